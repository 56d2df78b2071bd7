namespace Obrabex.Libraries.Bootstrapper.Contracts;

/// <summary>
/// A view that BootRegister.RegisterViews registers by name and ViewByName resolves.
/// </summary>
public interface IView
{
    bool? ShowDialog();
}
