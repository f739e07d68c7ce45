/*
 * TagPair links an edge tag to its FINS device text; TagOutput adds the last queued value, where
 * null forces a write.
 */
namespace EgFINS
{
    using RTedge;

    public class TagPair
    {
        public string cmd;              //"D000"
        public EgHgTagRef EdgeTag;
    }

    public class TagOutput : TagPair
    {
        public TagOutput(){
            value = null;
        }
        public object value;            //Last refleshed value
    }
}
