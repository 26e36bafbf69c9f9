/*
 * Result codes for dumping to AVI: zero for success, negative for failure.
 */
namespace ICIMAGESOURCELib
{
	enum AviDumpResult
	{
		Successful = 0,
		Failed = -1,
		Truncated = -2,
	}
}
