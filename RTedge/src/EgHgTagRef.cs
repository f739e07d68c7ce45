namespace RTedge
{
    /// <summary>
    /// スキャンリストの1行 (IN/OUT): Runtimeのタグ名、リンク先アドレス、タグの型
    /// </summary>
    public class EgHgTagRef
    {
        public string Name;
        public string Address;
        public ushort Type;
    }
}
