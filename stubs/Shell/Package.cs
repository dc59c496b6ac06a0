// Stand-in for the Visual Studio SDK's Microsoft.VisualStudio.Shell (the managed package framework),
// with only what MiviTra uses: the real one loads WPF, which does not run under Mono.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IServiceProvider
    {
        private IServiceProvider _site;
        private OleMenuCommandService _menuCommandService;

        // The host sites the package with its own services; as in Visual Studio, siting runs Initialize.
        public void SetSite(IServiceProvider site)
        {
            _site = site;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        // The menu command service is the package's own; every other service is asked of the site.
        public object GetService(Type serviceType)
        {
            if(serviceType == typeof(IMenuCommandService))
            {
                if(_menuCommandService == null)
                    _menuCommandService = new OleMenuCommandService(this);
                return _menuCommandService;
            }
            return _site == null ? null : _site.GetService(serviceType);
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }
}
