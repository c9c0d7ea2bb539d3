using System.Collections;

namespace PelvaNia.Utils
{
    /// <summary>
    /// Splits a command line into keys, each with an ArrayList of its values. "/key" or "-key" starts
    /// a key (names are lower-cased) and the arguments after it are its values. "@file" puts the
    /// file under the key "@", and a lone "@" takes the arguments after it. Arguments before any
    /// key are ignored.
    /// E.g. /launch 449C3C1A-1A04-49d2-A69F-4A53A4D8F199 gives this["launch"] = { "449C3C1A-..." }.
    /// </summary>
    public class CmdLineParser
    {
        private Hashtable _Keys = new Hashtable();

        public void ProcessCommandLine(string[] args)
        {
            _Keys.Clear();
            ArrayList values = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("@"))
                {
                    values = GetValues("@");
                    AddValue(values, arg.Substring(1));
                }
                else if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    values = GetValues(arg.Substring(1).ToLower());
                }
                else if (values != null)
                {
                    AddValue(values, arg);
                }
            }
        }

        /// <summary>
        /// The values given for the key, or null when the key was not on the command line.
        /// </summary>
        public object this[string key]
        {
            get { return _Keys[key]; }
        }

        private ArrayList GetValues(string key)
        {
            ArrayList values = _Keys[key] as ArrayList;
            if (values == null)
            {
                values = new ArrayList();
                _Keys[key] = values;
            }
            return values;
        }

        private static void AddValue(ArrayList values, string value)
        {
            value = value.Trim('"');
            if (value.Length > 0)
            {
                values.Add(value);
            }
        }
    }
}
