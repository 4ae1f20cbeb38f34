namespace IxveTor.Native
{
    /// <summary>
    /// A video input device: its friendly name and the moniker string that opens it.
    /// </summary>
    public class FilterInfo
    {
        public string Name { get; private set; }
        public string MonikerString { get; private set; }

        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }
}
