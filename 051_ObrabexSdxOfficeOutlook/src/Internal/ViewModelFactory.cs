using Autofac;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Makes the view models the container registers as themselves (preview, attachments, confirmation).
    /// </summary>
    internal interface IViewModelFactory
    {
        T Create<T>();
    }

    internal sealed class ViewModelFactory : IViewModelFactory
    {
        private readonly ILifetimeScope _scope;

        public ViewModelFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public T Create<T>() => _scope.Resolve<T>();
    }
}
