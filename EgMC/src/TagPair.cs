/*
 * Pairs a command string with an edge tag reference; TagOutput adds a value slot.
 */
using System;

namespace EgMC
{
    public class TagPair
    {
        public string cmd;
        public RTedge.EgHgTagRef EdgeTag;
    }

    public class TagOutput : TagPair
    {
        public Object value;
        public TagOutput() : base()
        {
            this.value = null;
        }
    }
}
