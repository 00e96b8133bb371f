/*
 * A named pin group whose pin list and shared option list are created empty with the object and
 * filled by the caller.
 */
using System.Collections.Generic;

namespace QTouch.Servies
{
    /// <summary>
    /// 一組腳位與該組共用的選項
    /// </summary>
    public class IoGroup
    {
        public IoGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<Pin> Pins { get; } = new List<Pin>();

        public List<TypeOption> Options { get; } = new List<TypeOption>();
    }
}
