/*
 * After the base designer is set up, a DialogContainer's ContentPanel is exposed under the name
 * ContentPanel so controls can be dropped into that panel in the form designer; any other
 * component is reported through Logging.Fail.
 */
namespace Solveto.Windows.Forms {
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;


    public class ContentPanelDesigner : ParentControlDesigner {

        public override void Initialize(IComponent component) {
            base.Initialize(component);
            DialogContainer d = component as DialogContainer;
            if (d != null) {
                EnableDesignMode(d.ContentPanel, "ContentPanel");
            } else {
                Logging.Fail("component={0}", component);
            }
        }
    }
}
