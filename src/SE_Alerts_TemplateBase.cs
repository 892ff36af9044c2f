#pragma warning disable 1591

namespace com.calsabex.plugins.external.kaseya.Webpages.SOLVEREN {
    using System;
    using System.Text;
    
    /// <summary>
    /// Base class for the templates
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
    public class SE_Alerts_TemplateBase {
        private StringBuilder generationEnvironmentField;
        private ToStringInstanceHelper toStringHelperField = new ToStringInstanceHelper();
        
        /// <summary>
        /// The string builder that generation-time code is using to assemble generated output
        /// </summary>
        protected StringBuilder GenerationEnvironment {
            get {
                if ((this.generationEnvironmentField == null)) {
                    this.generationEnvironmentField = new StringBuilder();
                }
                return this.generationEnvironmentField;
            }
            set {
                this.generationEnvironmentField = value;
            }
        }
        
        /// <summary>
        /// Write text directly into the generated output
        /// </summary>
        public void Write(string textToAppend) {
            if (string.IsNullOrEmpty(textToAppend)) {
                return;
            }
            this.GenerationEnvironment.Append(textToAppend);
        }
        
        /// <summary>
        /// Utility class to produce culture-oriented representation of an object as a string.
        /// </summary>
        public class ToStringInstanceHelper {
            private IFormatProvider formatProviderField = System.Globalization.CultureInfo.InvariantCulture;
            
            /// <summary>
            /// This is called from the compile/run appdomain to convert objects within an expression block to a string
            /// </summary>
            public string ToStringWithCulture(object objectToConvert) {
                if ((objectToConvert == null)) {
                    throw new ArgumentNullException("objectToConvert");
                }
                Type t = objectToConvert.GetType();
                System.Reflection.MethodInfo method = t.GetMethod("ToString", new Type[] { typeof(IFormatProvider) });
                if ((method == null)) {
                    return objectToConvert.ToString();
                }
                else {
                    return ((string)(method.Invoke(objectToConvert, new object[] { this.formatProviderField })));
                }
            }
        }
        
        /// <summary>
        /// Helper to produce culture-oriented representation of an object as a string
        /// </summary>
        public ToStringInstanceHelper ToStringHelper {
            get {
                return this.toStringHelperField;
            }
        }
    }
}
