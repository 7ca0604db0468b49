namespace TalvaLio.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Default {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Default() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TalvaLio.Resources.Default", typeof(Default).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Acceptado {
            get {
                return ResourceManager.GetString("Acceptado", resourceCulture);
            }
        }
        
        public static string Aguardando {
            get {
                return ResourceManager.GetString("Aguardando", resourceCulture);
            }
        }
        
        public static string Denegado {
            get {
                return ResourceManager.GetString("Denegado", resourceCulture);
            }
        }
        
        public static string MeasureDistance {
            get {
                return ResourceManager.GetString("MeasureDistance", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string PcTypes_MontecarloPc {
            get {
                return ResourceManager.GetString("PcTypes_MontecarloPc", resourceCulture);
            }
        }
        
        public static string PcTypes_MontecarloStart {
            get {
                return ResourceManager.GetString("PcTypes_MontecarloStart", resourceCulture);
            }
        }
        
        public static string PcTypes_NonStopStart {
            get {
                return ResourceManager.GetString("PcTypes_NonStopStart", resourceCulture);
            }
        }
        
        public static string PcTypes_Pass {
            get {
                return ResourceManager.GetString("PcTypes_Pass", resourceCulture);
            }
        }
        
        public static string PcTypes_Regularity {
            get {
                return ResourceManager.GetString("PcTypes_Regularity", resourceCulture);
            }
        }
        
        public static string PcTypes_SetFinishTime {
            get {
                return ResourceManager.GetString("PcTypes_SetFinishTime", resourceCulture);
            }
        }
        
        public static string PcTypes_StartFromStop {
            get {
                return ResourceManager.GetString("PcTypes_StartFromStop", resourceCulture);
            }
        }
        
        public static string PcTypes_WinPoints {
            get {
                return ResourceManager.GetString("PcTypes_WinPoints", resourceCulture);
            }
        }
        
        public static string RacePaymentMethod_RedsysCC {
            get {
                return ResourceManager.GetString("RacePaymentMethod_RedsysCC", resourceCulture);
            }
        }
        
        public static string RacePaymentMethods_Local {
            get {
                return ResourceManager.GetString("RacePaymentMethods_Local", resourceCulture);
            }
        }
        
        public static string RacePaymentMethods_PayPal {
            get {
                return ResourceManager.GetString("RacePaymentMethods_PayPal", resourceCulture);
            }
        }
        
        public static string RacePaymentMethods_WireTransfer {
            get {
                return ResourceManager.GetString("RacePaymentMethods_WireTransfer", resourceCulture);
            }
        }
        
        public static string StretchTypes_Circuit {
            get {
                return ResourceManager.GetString("StretchTypes_Circuit", resourceCulture);
            }
        }
        
        public static string StretchTypes_Regular {
            get {
                return ResourceManager.GetString("StretchTypes_Regular", resourceCulture);
            }
        }
        
        public static string StretchTypes_Sectores {
            get {
                return ResourceManager.GetString("StretchTypes_Sectores", resourceCulture);
            }
        }
        
        public static string TramosCalcar {
            get {
                return ResourceManager.GetString("TramosCalcar", resourceCulture);
            }
        }
    }
}
