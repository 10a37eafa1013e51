#pragma warning disable 1591

namespace CricApp.Droid {
	
	
	public partial class Resource {
        
        
        /// <summary>
        /// Inner class for some Style-specific resources.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
