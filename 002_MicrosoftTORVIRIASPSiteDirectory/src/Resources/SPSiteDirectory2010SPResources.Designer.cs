namespace Microsoft.TORVIRIA.SPSiteDirectory2010.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SPSiteDirectory2010SPResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SPSiteDirectory2010SPResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Microsoft.MCSUK.SPSiteDirectory2010.Resources.SPSiteDirectory2010SPResources", typeof(SPSiteDirectory2010SPResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Fields_Group {
            get {
                return ResourceManager.GetString("Fields_Group", resourceCulture);
            }
        }

        internal static string Fields_ParentSiteID_Description {
            get {
                return ResourceManager.GetString("Fields_ParentSiteID_Description", resourceCulture);
            }
        }

        internal static string Fields_ParentSiteID_DisplayName {
            get {
                return ResourceManager.GetString("Fields_ParentSiteID_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteAuthor_Description {
            get {
                return ResourceManager.GetString("Fields_SiteAuthor_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteAuthor_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteAuthor_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteCreationDate_Description {
            get {
                return ResourceManager.GetString("Fields_SiteCreationDate_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteCreationDate_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteCreationDate_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteDescription_Description {
            get {
                return ResourceManager.GetString("Fields_SiteDescription_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteDescription_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteDescription_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteHits_Description {
            get {
                return ResourceManager.GetString("Fields_SiteHits_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteHits_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteHits_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteID_Description {
            get {
                return ResourceManager.GetString("Fields_SiteID_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteID_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteID_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteImage_Description {
            get {
                return ResourceManager.GetString("Fields_SiteImage_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteImage_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteImage_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteLanguage_Description {
            get {
                return ResourceManager.GetString("Fields_SiteLanguage_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteLanguage_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteLanguage_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteMissingCount_Description {
            get {
                return ResourceManager.GetString("Fields_SiteMissingCount_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteMissingCount_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteMissingCount_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteMultiLingual_Description {
            get {
                return ResourceManager.GetString("Fields_SiteMultiLingual_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteMultiLingual_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteMultiLingual_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteOwners_Description {
            get {
                return ResourceManager.GetString("Fields_SiteOwners_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteOwners_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteOwners_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteQuotaUsed_Description {
            get {
                return ResourceManager.GetString("Fields_SiteQuotaUsed_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteQuotaUsed_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteQuotaUsed_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteSecondaryContact_Description {
            get {
                return ResourceManager.GetString("Fields_SiteSecondaryContact_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteSecondaryContact_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteSecondaryContact_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteStorage_Description {
            get {
                return ResourceManager.GetString("Fields_SiteStorage_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteStorage_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteStorage_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteSubWebs_Description {
            get {
                return ResourceManager.GetString("Fields_SiteSubWebs_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteSubWebs_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteSubWebs_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteTemplate_Description {
            get {
                return ResourceManager.GetString("Fields_SiteTemplate_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteTemplate_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteTemplate_DisplayName", resourceCulture);
            }
        }

        internal static string Fields_SiteURL_Description {
            get {
                return ResourceManager.GetString("Fields_SiteURL_Description", resourceCulture);
            }
        }

        internal static string Fields_SiteURL_DisplayName {
            get {
                return ResourceManager.GetString("Fields_SiteURL_DisplayName", resourceCulture);
            }
        }

        internal static string SiteDataWebpart_Description {
            get {
                return ResourceManager.GetString("SiteDataWebpart_Description", resourceCulture);
            }
        }

        internal static string SiteDataWebpart_Title {
            get {
                return ResourceManager.GetString("SiteDataWebpart_Title", resourceCulture);
            }
        }
    }
}
