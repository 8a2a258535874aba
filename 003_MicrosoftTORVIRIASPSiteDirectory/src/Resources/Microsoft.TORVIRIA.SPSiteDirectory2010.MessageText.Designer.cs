namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Microsoft_MCSUK_SPSiteDirectory2010_MessageText
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Microsoft_MCSUK_SPSiteDirectory2010_MessageText()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Microsoft.MCSUK.SPSiteDirectory2010.Resources.Microsoft.MCSUK.SPSiteDirectory2010.MessageText", typeof(Microsoft_MCSUK_SPSiteDirectory2010_MessageText).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string DeleteJobActivated
        {
            get
            {
                return ResourceManager.GetString("DeleteJobActivated", resourceCulture);
            }
        }

        internal static string DeleteJobNotActivated
        {
            get
            {
                return ResourceManager.GetString("DeleteJobNotActivated", resourceCulture);
            }
        }

        internal static string DeleteJobSuccess
        {
            get
            {
                return ResourceManager.GetString("DeleteJobSuccess", resourceCulture);
            }
        }

        internal static string GenericUIErrorText
        {
            get
            {
                return ResourceManager.GetString("GenericUIErrorText", resourceCulture);
            }
        }

        internal static string InvalidPageControls
        {
            get
            {
                return ResourceManager.GetString("InvalidPageControls", resourceCulture);
            }
        }

        internal static string SaveConflictDetectionText
        {
            get
            {
                return ResourceManager.GetString("SaveConflictDetectionText", resourceCulture);
            }
        }

        internal static string ScanJobActivatedOnWebApplication
        {
            get
            {
                return ResourceManager.GetString("ScanJobActivatedOnWebApplication", resourceCulture);
            }
        }

        internal static string ScanJobNotActivatedOnWebApplication
        {
            get
            {
                return ResourceManager.GetString("ScanJobNotActivatedOnWebApplication", resourceCulture);
            }
        }

        internal static string ScanJobSuccess
        {
            get
            {
                return ResourceManager.GetString("ScanJobSuccess", resourceCulture);
            }
        }

        internal static string SiteDirectoryActivated
        {
            get
            {
                return ResourceManager.GetString("SiteDirectoryActivated", resourceCulture);
            }
        }

        internal static string SiteDirectoryNotActivated
        {
            get
            {
                return ResourceManager.GetString("SiteDirectoryNotActivated", resourceCulture);
            }
        }

        internal static string SiteDirectoryNotConfigured
        {
            get
            {
                return ResourceManager.GetString("SiteDirectoryNotConfigured", resourceCulture);
            }
        }
    }
}
