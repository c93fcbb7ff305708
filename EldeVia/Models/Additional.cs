/*
 * Plain data holders for instruction content: Instructions carries a message, two button labels
 * and a list of InstructionsContent entries, each with a subtitle, a message and an image.
 */
using System.Collections.Generic;

namespace EldeVia.Models
{
    public class Instructions
    {
        public string InstructionsMsg { get; set; }
        public string InstrBtnExpanded { get; set; }
        public string InstrBtnCollapsed { get; set; }
        public List<InstructionsContent> InstructionsContent {  get; set; }

    }

    public class InstructionsContent
    {
        public string InstrSubTitle { get; set; }
        public string InstrSubMsg { get; set; }
        public string InstrSubImg { get; set; }
    }
}
