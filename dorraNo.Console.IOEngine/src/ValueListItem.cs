using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine
{
    /// <summary>
    /// One entry of a value list: the id is what is stored, the name what is shown.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FE91DCEF-F402-41C1-85D2-65264DBA656D")]
    [ComVisible(true)]
    public class ValueListItem
    {
        private string id;
        private string name;

        public ValueListItem(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}
