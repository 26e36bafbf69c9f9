/*
 * Exceptions with fixed messages and HRESULTs, used by ContainerBase when a lookup or a creation
 * fails.
 */
namespace dorraNo.Console.IOEngine
{
    public abstract class IOEngineException : System.Exception
    {
        protected IOEngineException(string message, int errorCode)
            : base(message)
        {
            // Adds the failure bit and facility 4, so 44004 (0xABE4) becomes 0x8004ABE4, which is
            // -2147177500 as an int.
            HResult = unchecked((int)(0x80040000L | errorCode));
        }
    }

    public class CantCreateContainedItemException : IOEngineException
    {
        public CantCreateContainedItemException()
            : base(
            "Can't create contained item.",
            44004
        )
        {
        }
    }

    public class ContainedItemNotFoundException : IOEngineException
    {
        public ContainedItemNotFoundException()
            : base(
            "Contained item not found.",
            44003
        )
        {
        }
    }
}
