// Stand-in for Unity UI's Dropdown: its list of option texts.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : MonoBehaviour
    {
        public List<string> options { get; } = new List<string>();

        public void AddOptions(List<string> options)
        {
            this.options.AddRange(options);
        }
    }
}
