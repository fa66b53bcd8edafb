// Stand-in for the analytics service. Nothing is sent: each event is printed as one line,
// e.g. "[analytics] tutorial_played method=interactive".
using System.Text;
using UnityEngine;

namespace Core.Analytics
{
    public static class Dispatcher
    {
        public class Param
        {
            public string key;
            public object value;

            public Param(string key, object value)
            {
                this.key = key;
                this.value = value;
            }
        }

        public static void SendEvent(string name)
        {
            SendEvent(name, new Param[0]);
        }

        public static void SendEvent(string name, string key, object value)
        {
            SendEvent(name, new Param(key, value));
        }

        public static void SendEvent(string name, params Param[] parameters)
        {
            var line = new StringBuilder("[analytics] ").Append(name);
            foreach (Param p in parameters)
            {
                line.Append(' ').Append(p.key).Append('=').Append(p.value);
            }
            Debug.Log(line.ToString());
        }
    }
}
