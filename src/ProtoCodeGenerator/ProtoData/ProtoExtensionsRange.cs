/*
 * Holds a range of extension field numbers; Length is End minus Start, so 100..200 gives 100.
 */
namespace ProtoCodeGenerator.ProtoData
{
    public class ProtoExtensionsRange
    {
        public int Start { get; set; }
        public int End { get; set; }
        public int Length
        {
            get
            {
                return (this.End - this.Start);
            }
        }
    }
}
