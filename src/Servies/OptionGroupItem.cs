/*
 * A headed group of option controls, whose list starts empty and is filled in place.
 */
using System.Collections.Generic;

namespace QTouch.Servies
{
    public class OptionGroupItem
    {
        public OptionGroupItem(string groupHeader)
        {
            GroupHeader = groupHeader;
            Controls = new List<OptionControlItem>();
        }

        public string GroupHeader { get; internal set; }

        public List<OptionControlItem> Controls { get; private set; }
    }
}
