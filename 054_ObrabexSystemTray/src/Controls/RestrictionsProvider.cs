namespace Obrabex.Sdx.Controls.SharedUI
{
    /// <summary>Offers extra restrictions ("Id=Value", '!' first for a mandatory one) for a package.</summary>
    public interface IRestrictionsProvider
    {
        string[] GetRestrictions();
    }

    public class NullRestrictionsProvider : IRestrictionsProvider
    {
        public string[] GetRestrictions()
        {
            return new string[0];
        }
    }
}
