/*
 * Gives each proto element a Name, a FullName that by default returns Name, and a ToString of the
 * form "TypeName: Name" when Name is set.
 */
namespace ProtoCodeGenerator.ProtoData
{
    public abstract class AProtoBase
    {
        public string Name { get; set; }

        public virtual string FullName { get { return Name; } }

        public override string ToString()
        {
            if (Name != null)
                return this.GetType().Name + ": " + this.Name;
            return base.ToString();
        }
    }
}
