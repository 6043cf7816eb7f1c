using System;
using System.Text;
using Solveto.Win32;
using System.Diagnostics;


namespace Solveto.ClickRecorder {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TextResources {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TextResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Solveto.ClickRecorder.TextResources", typeof(TextResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cleared.
        /// 
        ///#{UIName:text}
        ///#{UIName:value}.
        /// </summary>
        internal static string CheckBoxClearedFormat {
            get {
                return ResourceManager.GetString("CheckBoxClearedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checked.
        /// 
        ///#{UIName:text}
        ///#{UIName:value}.
        /// </summary>
        internal static string CheckBoxSelectedFormat {
            get {
                return ResourceManager.GetString("CheckBoxSelectedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to =&gt; {UIValue#2}&lt;/div&gt;.
        /// </summary>
        internal static string DialogEndFormat {
            get {
                return ResourceManager.GetString("DialogEndFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} =&gt; &lt;div class=&quot;dialog&quot;&gt;.
        /// </summary>
        internal static string DialogStartFormat {
            get {
                return ResourceManager.GetString("DialogStartFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to .
        /// </summary>
        internal static string EnfOfSentences {
            get {
                return ResourceManager.GetString("EnfOfSentences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ENTER.
        /// 
        ///#{KeyName}.
        /// </summary>
        internal static string KeyNameEnter {
            get {
                return ResourceManager.GetString("KeyNameEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ESC.
        /// 
        ///#{KeyName}.
        /// </summary>
        internal static string KeyNameEscape {
            get {
                return ResourceManager.GetString("KeyNameEscape", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PRINT SCREEN.
        /// 
        ///#{KeyName}.
        /// </summary>
        internal static string KeyNameSnapshot {
            get {
                return ResourceManager.GetString("KeyNameSnapshot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to TAB.
        /// 
        ///#{KeyName}.
        /// </summary>
        internal static string KeyNameTab {
            get {
                return ResourceManager.GetString("KeyNameTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type.
        /// 
        ///#{Key}.
        /// </summary>
        internal static string KeyPressFormat {
            get {
                return ResourceManager.GetString("KeyPressFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to =&gt; {UIValue#2}}&lt;/div&gt;.
        /// </summary>
        internal static string MenuEndFormat {
            get {
                return ResourceManager.GetString("MenuEndFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to =&gt; {UIValue#2}&lt;/div&gt;.
        /// </summary>
        internal static string MenuPopupEndFormat {
            get {
                return ResourceManager.GetString("MenuPopupEndFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} =&gt; &lt;div class=&quot;menu&quot;&gt;.
        /// </summary>
        internal static string MenuPopupStartFormat {
            get {
                return ResourceManager.GetString("MenuPopupStartFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} =&gt; {1} =&gt; &lt;div class=&quot;menu&quot;&gt;.
        /// </summary>
        internal static string MenuStartFormat {
            get {
                return ResourceManager.GetString("MenuStartFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Alt.
        /// </summary>
        internal static string ModifierKeyAlt {
            get {
                return ResourceManager.GetString("ModifierKeyAlt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ctrl.
        /// </summary>
        internal static string ModifierKeyCtrl {
            get {
                return ResourceManager.GetString("ModifierKeyCtrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shift.
        /// </summary>
        internal static string ModifierKeyShift {
            get {
                return ResourceManager.GetString("ModifierKeyShift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left button.
        /// </summary>
        internal static string MouseButton0 {
            get {
                return ResourceManager.GetString("MouseButton0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right button.
        /// </summary>
        internal static string MouseButton1 {
            get {
                return ResourceManager.GetString("MouseButton1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} button.
        /// </summary>
        internal static string MouseButtonFormat {
            get {
                return ResourceManager.GetString("MouseButtonFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click &lt;img class=&quot;imgbtn&quot; src=&quot;left.png&quot; alt=&quot;MouseButton#0&quot; /&gt; {MouseModifierKey}{UITarget}.
        /// </summary>
        internal static string MouseClick0Format {
            get {
                return ResourceManager.GetString("MouseClick0Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click &lt;img class=&quot;imgbtn&quot; src=&quot;right.png&quot; alt=&quot;MouseButton#1&quot; /&gt; {MouseModifierKey}{UITarget}.
        /// </summary>
        internal static string MouseClick1Format {
            get {
                return ResourceManager.GetString("MouseClick1Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click {MouseModifierKey}{UITarget} by {MouseButton}.
        /// </summary>
        internal static string MouseClickFormat {
            get {
                return ResourceManager.GetString("MouseClickFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double-click &lt;img class=&quot;imgbtn&quot; src=&quot;left.png&quot; alt=&quot;MouseButton#0&quot; /&gt;  {MouseModifierKey}{UITarget}.
        /// </summary>
        internal static string MouseDoubleClick0Format {
            get {
                return ResourceManager.GetString("MouseDoubleClick0Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double-click {MouseModifierKey}{UITarget} by {MouseButton}.
        /// </summary>
        internal static string MouseDoubleClickFormat {
            get {
                return ResourceManager.GetString("MouseDoubleClickFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hold down {MouseModifierKey}{UITarget} by {MouseButton}.
        /// </summary>
        internal static string MouseDownFormat {
            get {
                return ResourceManager.GetString("MouseDownFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Drag {MouseModifierKey}{UITarget} {MouseDragTarget} by {MouseButton}.
        /// </summary>
        internal static string MouseDragFromToFormat {
            get {
                return ResourceManager.GetString("MouseDragFromToFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  to .
        /// </summary>
        internal static string MouseDragNoTarget {
            get {
                return ResourceManager.GetString("MouseDragNoTarget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  to {UITarget}.
        /// </summary>
        internal static string MouseDragTargetFormat {
            get {
                return ResourceManager.GetString("MouseDragTargetFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  while pressing „{Key}” key.
        /// </summary>
        internal static string MouseModifierKeyFormat {
            get {
                return ResourceManager.GetString("MouseModifierKeyFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Release {MouseModifierKey}{UITarget} by {MouseButton}.
        /// </summary>
        internal static string MouseUpFormat {
            get {
                return ResourceManager.GetString("MouseUpFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {UIValue#0} =&gt; &lt;div class=&quot;dialog&quot;&gt; 〈{UIName#0}〉 =&gt; {UIValue#2}&lt;/div&gt;.
        /// </summary>
        internal static string ParentGroupingFormat {
            get {
                return ResourceManager.GetString("ParentGroupingFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {UIValue#0} =&gt; &lt;div class=&quot;dialog&quot;&gt; 〈{UIName#0}〉 =&gt; {UIValue#2}&lt;/div&gt;.
        /// </summary>
        internal static string ParentListFormat {
            get {
                return ResourceManager.GetString("ParentListFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} =&gt; &lt;div class=&quot;menu&quot;&gt;.
        /// </summary>
        internal static string ParentMenu0Format {
            get {
                return ResourceManager.GetString("ParentMenu0Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 〈{UIName#0}〉 =&gt; &lt;div class=&quot;menu&quot;&gt;.
        /// </summary>
        internal static string ParentMenuNFormat {
            get {
                return ResourceManager.GetString("ParentMenuNFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ⟨{UIValue#0}⟩ =&gt; &lt;div class=&quot;dialog&quot;&gt; 〈{UIName#0}〉 =&gt; {UIValue#2}&lt;/div&gt;.
        /// </summary>
        internal static string ParentMsgBoxFormat {
            get {
                return ResourceManager.GetString("ParentMsgBoxFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client.
        /// </summary>
        internal static string RoleTextClient {
            get {
                return ResourceManager.GetString("RoleTextClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Grouping.
        /// </summary>
        internal static string RoleTextGrouping {
            get {
                return ResourceManager.GetString("RoleTextGrouping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List item.
        /// </summary>
        internal static string RoleTextListItem {
            get {
                return ResourceManager.GetString("RoleTextListItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Menu item.
        /// </summary>
        internal static string RoleTextMenuItem {
            get {
                return ResourceManager.GetString("RoleTextMenuItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Menu popup.
        /// </summary>
        internal static string RoleTextMenuPopup {
            get {
                return ResourceManager.GetString("RoleTextMenuPopup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message Box.
        /// </summary>
        internal static string RoleTextMessageBox {
            get {
                return ResourceManager.GetString("RoleTextMessageBox", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Outline item.
        /// </summary>
        internal static string RoleTextOutlineItem {
            get {
                return ResourceManager.GetString("RoleTextOutlineItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pane.
        /// </summary>
        internal static string RoleTextPane {
            get {
                return ResourceManager.GetString("RoleTextPane", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Push button.
        /// </summary>
        internal static string RoleTextPushButton {
            get {
                return ResourceManager.GetString("RoleTextPushButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text.
        /// </summary>
        internal static string RoleTextText {
            get {
                return ResourceManager.GetString("RoleTextText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// 
        ///#{UIType}.
        /// </summary>
        internal static string UnknownTargetName {
            get {
                return ResourceManager.GetString("UnknownTargetName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to access denied.
        /// </summary>
        internal static string ValueAccessDenied {
            get {
                return ResourceManager.GetString("ValueAccessDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changed.
        /// 
        ///#{UIName:text}.
        /// </summary>
        internal static string ValueChangedFormat {
            get {
                return ResourceManager.GetString("ValueChangedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changed to &lt;i&gt;read only&lt;/i&gt;.
        /// 
        ///#{UIName:text}.
        /// </summary>
        internal static string ValueChangedReadOnlyFormat {
            get {
                return ResourceManager.GetString("ValueChangedReadOnlyFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changed to [#{UIValue:text}]:
        /// 
        ///&lt;pre&gt;
        ///#{Value:text}
        ///&lt;/pre&gt;.
        /// </summary>
        internal static string ValueChangedTextFormat {
            get {
                return ResourceManager.GetString("ValueChangedTextFormat", resourceCulture);
            }
        }
    }
}
