namespace LantaDor.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LantaDor.Properties.Resources", typeof(Resources).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 활성화된 Step이 없습니다.
        /// </summary>
        internal static string MsgNoStep {
            get {
                return ResourceManager.GetString("MsgNoStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 범위를 벗어났습니다.
        /// </summary>
        internal static string MsgOutofRange {
            get {
                return ResourceManager.GetString("MsgOutofRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Init, Mid, Final 값은 서로 다르게 설정해야 합니다.
        /// </summary>
        internal static string MsgSameInitMidFinal {
            get {
                return ResourceManager.GetString("MsgSameInitMidFinal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mid, Final 값은 서로 다르게 설정해야 합니다.
        /// </summary>
        internal static string MsgSameMidFinal {
            get {
                return ResourceManager.GetString("MsgSameMidFinal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disk의 공간이 부족합니다.
        ///{0}
        /// </summary>
        internal static string NoEnoughSpace {
            get {
                return ResourceManager.GetString("NoEnoughSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step.
        /// </summary>
        internal static string Step {
            get {
                return ResourceManager.GetString("Step", resourceCulture);
            }
        }
    }
}
