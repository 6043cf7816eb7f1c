/*
 * Describes a window handle as one entry in a linked chain of recorded click targets, keeping its
 * class, text, styles and bounds and an optional screen image. Data contract serialization carries
 * the raw handle pointers through private or privately set IntPtr properties, because the pointer
 * fields themselves are not data members. InsertHwndsFromPointToParents seeds a chain from a
 * handle, adds its parents and then inserts children under the point from the first entry that
 * counts as a window. Many predicates classify the window by class name and style bits, and Role,
 * IsTopLevelWindow and VisibleBoundsOverride build on them. CaptureScreenImages walks the chain
 * afterwards and stores images, using the translucent capture path when IsTranslucent says so.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Solveto.Collection;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
  [Serializable()]
  [DataContract()]
  [KnownType(typeof(DesktopTargetInfo))]
  [KnownType(typeof(ScreenTargetInfo))]
  [KnownType(typeof(MsgBoxTargetInfo))]
  public unsafe partial class HwndTargetInfo : MsaaTargetInfo {
    /// <summary>
    /// The three pointer fields are marked NonSerialized, and their values reach data contract
    /// serialization only through the IntPtr properties named Hwnd, HwndParent and HwndOwner.
    /// </summary>
    [NonSerialized]
    unsafe HWND__* _hWnd;
    [NonSerialized]
    unsafe HWND__* _hWndParent;
    [NonSerialized]
    unsafe HWND__* _hWndOwner;

    [DataMember(Name = "HwndType")]
    private HwndTargetInfoType _HwndType;

    [DataMember(Name = "WindowBounds")]
    private Rectangle _WindowBounds;

    [DataMember(Name = "ExtendedFrameBounds")]
    private Rectangle _ExtendedFrameBounds;

    [DataMember(Name = "ClassName")]
    private String _ClassName;

    [DataMember(Name = "RealClassName")]
    private String _RealClassName;

    [DataMember(Name = "ClassStyle")]
    private uint _ClassStyle;

    [DataMember(Name = "WindowText")]
    private String _Text;

    [DataMember(Name = "WindowStyle")]
    private uint _Style;

    [DataMember(Name = "WindowStyleEx")]
    private uint _StyleEx;

    /// <summary>
    /// CopyFrom does not copy this field, so a copied entry has no image until one is captured for
    /// it.
    /// </summary>
    [DataMember(Name = "ScreenImage")]
    private ScreenImage _Image;

    public HwndTargetInfo() {
    }

    /// <summary>
    /// Copies the base state first; only when the source is also an HwndTargetInfo are the handles
    /// and window fields copied, while any other source type leaves them unchanged.
    /// </summary>
    protected override void CopyFrom(TargetInfo source) {
      base.CopyFrom(source);
      HwndTargetInfo info = source as HwndTargetInfo;
      if (info != null) {
        this._hWnd = info._hWnd;
        this._hWndParent = info._hWndParent;
        this._hWndOwner = info._hWndOwner;
        this._HwndType = info._HwndType;
        this._WindowBounds = info._WindowBounds;
        this._ExtendedFrameBounds = info._ExtendedFrameBounds;
        this._ClassName = info._ClassName;
        this._RealClassName = info._RealClassName;
        this._ClassStyle = info._ClassStyle;
        this._Text = info._Text;
        this._Style = info._Style;
        this._StyleEx = info._StyleEx;
      }
    }

    /// <summary>
    /// Builds the entry through the single-argument FromHwnd and then overwrites its HwndType with
    /// the given type.
    /// </summary>
    public static HwndTargetInfo FromHwnd(HWND__* hWnd, HwndTargetInfoType type) {
      var t = FromHwnd(hWnd);
      t.HwndType = type;
      return t;
    }

    /// <summary>
    /// A null handle starts the chain from the desktop entry returned by AddDesktop; any other
    /// handle becomes a new inserted entry. Parents are added from that entry, and children under
    /// pt are then inserted below the first IsWindow entry at or after it.
    /// </summary>
    public static void InsertHwndsFromPointToParents(TargetInfoCollection rgtgt, HWND__* hWnd, Point pt) {
      HwndTargetInfo target;
      if (hWnd == null) {
        target = AddDesktop(rgtgt);
      } else {
        target = FromHwnd(hWnd);
        rgtgt.Insert(target);
      }

      target.AddParentHwnds(pt);
      // The search runs forward through Next from target, so entries before target are never
      // picked here.
      HwndTargetInfo w = FirstIsWindowOrDefault(target);
      if (w == null) {
        // When no entry qualifies, the last entry of the chain is used, and the cast requires that
        // entry to be an HwndTargetInfo.
        w = (HwndTargetInfo) target.Last();
      }
      w.InsertChildHwnds(pt);
    }

    internal unsafe HWND__* HwndInternal {
      get { return this._hWnd; }
    }

    internal unsafe HWND__* HwndParentInternal {
      get { return this._hWndParent; }
      private set { this._hWndParent = value; }
    }

    internal unsafe HWND__* HwndOwnerInternal {
      get { return this._hWndOwner; }
      private set { this._hWndOwner = value; }
    }

    override public IntPtr Hwnd {
      get { return new IntPtr(this._hWnd); }
    }

    /// <summary>
    /// The setter turns the deserialized IntPtr back into the handle pointer, because _hWnd itself
    /// is not a data member.
    /// </summary>
    [DataMember(Name = "Hwnd")]
    private IntPtr HwndForDataMember {
      get { return new IntPtr(this._hWnd); }
      set { this._hWnd = (HWND__*) value.ToPointer(); }
    }


    /// <summary>
    /// The private setter exists so that data contract deserialization can restore the parent
    /// handle.
    /// </summary>
    [DataMember(Name = "HwndParent"),DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public IntPtr HwndParent {
      get { return new IntPtr(this._hWndParent); }
      private set { this._hWndParent = (HWND__*) value.ToPointer(); }
    }

    [DataMember(Name = "HwndOwner"),DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public IntPtr HwndOwner {
      get { return new IntPtr(this._hWndOwner); }
      private set { this._hWndOwner = (HWND__*) value.ToPointer(); }
    }

    [DefaultValue(HwndTargetInfoType.Default),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public HwndTargetInfoType HwndType {
      get { return this._HwndType; }
      protected set { this._HwndType = value; }
    }

    /// <summary>
    /// Bounds reports the extended frame rectangle, not WindowBounds, so visibility clipping and
    /// capture both work on the frame bounds.
    /// </summary>
    public override System.Drawing.Rectangle Bounds {
      get { return this._ExtendedFrameBounds; }
    }

    public Rectangle WindowBounds {
      get { return this._WindowBounds; }
    }

    public Rectangle ExtendedFrameBounds {
      get { return this._ExtendedFrameBounds; }
    }


    /// <summary>
    /// Both the visible style bit and the base visibility must hold; a cleared style bit makes the
    /// window invisible whatever the base reports.
    /// </summary>
    public override bool IsVisible {
      get {
        return (this._Style & (uint)WinUser.WindowStyles.Visible) != 0
          && base.IsVisible;
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public String ClassName {
      get {
        return _ClassName;
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public String RealClassName {
      get {
        return _RealClassName;
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public String WindowText {
      get {
        return _Text;
      }
    }

    public uint ClassStyle {
      get {
        return this._ClassStyle;
      }
    }

    public uint WindowStyle {
      get {
        return this._Style;
      }
    }

    public uint WindowStyleEx {
      get {
        return this._StyleEx;
      }
    }

    /// <summary>
    /// A null parent handle marks a top-level entry, and IsWindow, CaptureScreenImages,
    /// VisibleBoundsOverride and IsTranslucent all branch on this.
    /// </summary>
    public bool IsParentWindowNull {
      get { return this.HwndParentInternal == null; }
    }

    /// <summary>
    /// Tests bit 25 of the window style word; IsMaximized below tests bit 24 in the same way.
    /// </summary>
    public bool IsClipChildren {
      get { return ((this._Style >> 25) & 1) != 0; }
    }

    public bool IsMaximized {
      get { return ((this._Style >> 24) & 1) != 0; }
    }

    public bool IsTopMost {
      get { return (this.WindowStyleEx & 0x00000008 /* WS_EX_TOPMOST */) == 0x00000008; }
    }

    /// <summary>
    /// A null argument places no constraint on that name, so IsClassName(null, null) is always
    /// true; each non-null argument must match exactly and case-sensitively.
    /// </summary>
    public bool IsClassName(String className, String realClassName) {
      if (className != null && !String.Equals(className, this.ClassName, StringComparison.Ordinal)
        || realClassName != null && !String.Equals(realClassName, this.RealClassName, StringComparison.Ordinal)
        )
        return false;
      return true;
    }

    public bool IsDesktop {
      get { return String.Equals(this.ClassName, "#32769", StringComparison.Ordinal); }
    }

    public bool IsDialog {
      get { return String.Equals(this.ClassName, "#32770", StringComparison.Ordinal); }
    }

    public bool IsDropDownList {
      get { return String.Equals(this.ClassName, "ComboLBox", StringComparison.Ordinal); }
    }

    public bool IsMenu {
      get { return String.Equals(this.ClassName, "#32768", StringComparison.Ordinal) || String.Equals(this.ClassName, "MsoCommandBarPopup", StringComparison.Ordinal); }
    }

    public bool IsOfficeSdmWindow {
      get {
        String s = this.ClassName;
        return s != null && s.StartsWith("bosa_sdm_Microsoft Office ", StringComparison.Ordinal);
      }
    }

    public bool IsProgramManager {
      get {
        String s = this.ClassName;
        if (s == null)
          return false;
        return String.Equals(s, "Progman", StringComparison.Ordinal)
          || String.Equals(s, "WorkerW", StringComparison.Ordinal);
      }
    }

    /// <summary>
    /// Needs both this class name and the class name of the nearest earlier HwndTargetInfo returned
    /// by PreviousOfType, so the result depends on the entry's position in the chain.
    /// </summary>
    public bool IsStartMenu {
      get {
        if (String.Equals(ClassName, "BaseBar", StringComparison.Ordinal)) {
          HwndTargetInfo previous = PreviousOfType<HwndTargetInfo>();
          if (previous != null && String.Equals(previous.ClassName, "MenuSite", StringComparison.Ordinal))
            return true;
        }
        return false;
      }
    }

    public bool IsToolTips {
      get { return String.Equals(ClassName, "tooltips_class32", StringComparison.Ordinal); }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), DefaultValue(AccessibleRole.Default)]
    public AccessibleRole RoleFromHwnd {
      get {
        if (String.Equals(ClassName, "Button", StringComparison.Ordinal)) {
          switch (WindowStyle & 0xF /* BS_TYPEMASK */) {
            default:
            case 0x0: /* BS_PUSHBUTTON */
            case 0x1: /* BS_DEFPUSHBUTTON */
              return AccessibleRole.PushButton;
            case 0x2: /* BS_CHECKBOX */
            case 0x3: /* BS_AUTOCHECKBOX */
            case 0x5: /* BS_3STATE */
            case 0x6: /* BS_AUTO3STATE */
              return AccessibleRole.CheckButton;
            case 0x4: /* BS_RADIOBUTTON */
            case 0x9: /* BS_AUTORADIOBUTTON */
              return AccessibleRole.RadioButton;
            case 0x7: /* BS_GROUPBOX */
              return AccessibleRole.Grouping;
          }
        } else if (IsClassName("ComboLBox", "ListBox")) {
          switch (WindowStyle & 0xF) {
            default:
              return AccessibleRole.ComboBox;
            case 0x2: /* CBS_DROPDOWN */
            case 0x3: /* CBS_DROPDOWNLIST */
              return AccessibleRole.DropList;
          }
        } else if (String.Equals(ClassName, "ToolbarWindow32", StringComparison.Ordinal))
          return AccessibleRole.ToolBar;
        else if (IsMenu)
          return AccessibleRole.MenuPopup;
        else if (IsWindow)
          return IsDialog ? AccessibleRole.Dialog : AccessibleRole.Window;
        else
          return AccessibleRole.Default;
      }
    }

    /// <summary>
    /// Returns true if the HWND is a "toplevel" window. Popup menus, dropdown lists and
    /// tooltips return false, all other IsWindow HWNDs return true.
    /// </summary>
    public override bool IsTopLevelWindow {
      get {
        return !(
          IsDropDownList
          || IsMenu
          || IsToolTips
          )
          && IsWindow;
      }
    }

    /// <summary>
    /// The checks run in order and the first one that succeeds decides; an entry with no handle is
    /// never a window, even when it has no parent.
    /// </summary>
    public bool IsWindow {
      get {

        // an HWND cannot be a window if it never had an HWND.
        if (this.HwndInternal == null)
          return false;
        
        // everything that's top-level is a window.
        if (this.IsParentWindowNull)
          return true;

        // visible popups with a caption are always a window.
        int style = (int) WindowStyle;
        // Every bit of the mask must be set, so a style that has only some of these bits falls
        // through to the later checks.
        if ((style & unchecked((int) 0x90C00000)) == unchecked((int) 0x90C00000))
          return true;

        // special case for MS dialog: modal frame without DS_CONTROL.
        if (IsDialog) {
          // The test holds only when bit 0x80 is set and bit 0x400 is clear, for example for style
          // 0x80 but not for style 0x480.
          if ((style & 0x480) == 0x80)
            return true;
        }

        // everything with a modal dialog frame is a window.
        return (this.WindowStyleEx & 0x00000001 /* WS_EX_DLGMODALFRAME */) != 0;
      }
    }

    /// <summary>
    /// Returns e itself or the nearest following HwndTargetInfo for which IsWindow is true,
    /// skipping entries of other types; it returns null when e is null or nothing qualifies.
    /// </summary>
    public static HwndTargetInfo FirstIsWindowOrDefault(TargetInfo e) {
      while (e != null) {
        HwndTargetInfo w = e as HwndTargetInfo;
        if (w != null && w.IsWindow)
          return w;
        e = e.Next;
      }
      return null;
    }

    /// <summary>
    /// Prefers the accessible name from the base and falls back to the window text; an empty string
    /// at either step counts as missing, so the result is never empty, only null.
    /// </summary>
    public override string Name {
      get {
        String r = base.Name;
        if (!String.IsNullOrEmpty(r))
          return r;
        r = this._Text;
        if (!String.IsNullOrEmpty(r))
          return r;
        return null;
      }
    }

    /// <summary>
    /// Base roles above None are kept, except Window; Default, None and Window are refined through
    /// RoleFromHwnd. For example, a base Window on a dialog class becomes Dialog, while a refined
    /// None or Default keeps the base role.
    /// </summary>
    public override AccessibleRole Role {
      get {
        AccessibleRole r = base.Role;
        if(r < AccessibleRole.Default || r > AccessibleRole.None && r != AccessibleRole.Window)
          return r;
        AccessibleRole check = this.RoleFromHwnd;
        if(check == AccessibleRole.None || check == AccessibleRole.Default)
          return r;
        return check;
      }
    }

    /// <summary>
    /// A top-level maximized window is clipped to the next ScreenTargetInfo in the chain. A child
    /// window is clipped to its parent entry's frame only when that parent has IsClipChildren; the
    /// recursion then continues upward and stops at the first parent that lacks it or is not in the
    /// chain.
    /// </summary>
    protected override void VisibleBoundsOverride(ref Rectangle bounds) {
      HWND__* parent = this.HwndParentInternal;
      if (parent == null) {
        if (this.IsMaximized) {
          ScreenTargetInfo screen = this.NextOfType<ScreenTargetInfo>();
          if (screen != null) {
            bounds.Intersect(screen.Bounds);
          }
        }
      } else {
        HwndTargetInfo parentInfo = base.NextHwnd<HwndTargetInfo>(new IntPtr(parent));
        if (parentInfo != null && parentInfo.IsClipChildren) {
          bounds.Intersect(parentInfo.ExtendedFrameBounds);
          parentInfo.VisibleBoundsOverride(ref bounds);
        }
      }
    }

    public static bool IsDesktopTargetInfo(TargetInfo t) {
      HwndTargetInfo h = t as HwndTargetInfo;
      if (h != null && h.IsDesktop)
        return true;
      return false;
    }

    public static bool IsDesktopOrScreenTargetInfo(TargetInfo t) {
      if (IsDesktopTargetInfo(t))
        return true;
      if (t as ScreenTargetInfo != null)
        return true;
      return false;
    }

    /// <summary>
    /// Searches forward for an existing entry with this handle. If none exists it creates one,
    /// placing it after a ScreenTargetInfo that directly follows this entry, or otherwise directly
    /// after this entry.
    /// </summary>
    private HwndTargetInfo FindHwndOrInsertAfterSelf(HWND__* hWnd, HwndTargetInfoType source) {
      TargetInfo current = base.Next;
      while (current != null) {
        HwndTargetInfo hi = current as HwndTargetInfo;
        if (hi != null && hi.HwndInternal == hWnd)
          return hi;
        current = current.Next;
      } // end while
      HwndTargetInfo ri = FromHwnd(hWnd, source);
      ScreenTargetInfo si = base.Next as ScreenTargetInfo;
      if (si != null)
        si.InsertAfterSelf(ri);
      else
        base.InsertAfterSelf(ri);
      return ri;
    }

    /// <summary>
    /// Searches backward for an existing entry with this handle, and otherwise creates one and
    /// inserts it directly before this entry.
    /// </summary>
    private HwndTargetInfo FindHwndOrInsertBeforeSelf(HWND__* hWnd, HwndTargetInfoType source) {
      TargetInfo previous = base.Previous;
      while (previous != null) {
        HwndTargetInfo hi = previous as HwndTargetInfo;
        if (hi != null && hi.HwndInternal == hWnd)
          return hi;
        previous = previous.Previous;
      } // end while
      HwndTargetInfo ri = FromHwnd(hWnd, source);
      base.InsertBeforeSelf(ri);
      return ri;
    }

    public override ScreenImage ScreenImage {
      get {
        return this._Image;
      }
    }

    /// <summary>
    /// Walks forward from t. A visible top-level entry without an image is captured at once and
    /// clears pending, and an entry that already has an image also clears it. Invisible entries
    /// leave pending unchanged. For the chain child A, child B, top-level C, only C is captured;
    /// for top-level C followed by child D, both are captured, with D captured after the walk.
    /// </summary>
    public static void CaptureScreenImages(TargetInfo t) {
      HwndTargetInfo pending = null;
      if (t != null) {
        do {
          HwndTargetInfo ht = t as HwndTargetInfo;
          if (ht != null) {
            if (ht._Image != null)
              pending = null;
            else if (ht.IsVisible) {
              if (!ht.IsParentWindowNull)
                pending = ht;
              else {
                ht.CaptureScreenImage();
                pending = null;
              }
            }
          }
          t = t.Next;
        } while (t != null);
      }

      // Only the last visible child that no later entry cleared gets an image, and it is captured
      // after the walk.
      if (pending != null)
        pending.CaptureScreenImage();
    }

    /// <summary>
    /// Nothing is captured when the bounds clipped by the parents are empty, and IsTranslucent may
    /// widen r before capture.
    /// </summary>
    private void CaptureScreenImage() {
      Rectangle r = this.BoundsClippedByParents;
      if (!DrawingHelper.IsEmptySize(r)) {
        if (IsTranslucent(ref r)) {
          try {
            this._Image = ScreenImageTranslucent.CaptureScreenImageTranslucent(this.Hwnd, r);
            return;
          } catch(Exception ex) {
            // Only an invalid-handle error is absorbed; the entry is then flagged and falls back
            // to the plain screen capture below, while any other exception propagates.
            if(!Win32Error.IsWin32(ex, Win32ErrorCode.ERROR_INVALID_WINDOW_HANDLE))
              throw;
            this.IsHwndInvalid = true;
          }
        }
        this._Image = ScreenImage.CaptureScreenImage(r);
        // The handle is checked again after the capture, so a window that closed during it is
        // flagged as invalid.
        if (!this.IsHwndInvalid && NativeMethods.IsWindow(this.HwndInternal) == 0)
          this.IsHwndInvalid = true;
      }
    }

    /// <summary>
    /// Can enlarge bounds through ref. For example, with composition enabled, a top-level,
    /// non-maximized window at X=100, Y=100, width 800, height 600 that has the edge style is
    /// inflated to 84, 84, 832, 632. The result is then cut to the virtual screen, and to the
    /// window's monitor when only the inflated rectangle leaves it.
    /// </summary>
    private bool IsTranslucent(ref Rectangle bounds) {
      if (this.IsDesktop)
        return false;

      // always use translucency if DWM composition is enabled.
      if (Dwm.IsCompositionEnabled) {
        if (this.IsProgramManager)
          return false; // screen itself is composition
        // All four conditions must hold before the bounds are widened; otherwise composition still
        // returns true with the bounds unchanged.
        if (this.IsParentWindowNull && !this.IsMaximized && (this.WindowStyleEx & 0x00000100 /* WS_EX_WINDOWEDGE */) != 0 && Recorder.IsDropShadowsUnderWindowsWithDwm) {
          // inflate to fully include the dropshadow
          Rectangle original = bounds;
          bounds.Inflate(16, 16);

          // calculate screen rectangle
          bounds.Intersect(SystemInformation.VirtualScreen);
          Rectangle window = Screen.GetBounds(original);
          if (window.Contains(original) && !window.Contains(bounds))
            bounds.Intersect(window);
        }
        return true;
      }

      // always use translucency for WS_EX_LAYERED.
      if ((this.WindowStyleEx & 0x00080000 /* WS_EX_LAYERED */) != 0)
        return true;

      // see if the window has a region and determine translucency that way. this is
      // known to fail in that a window region that covers the whole window is the
      // equivalent of no region.
      HRGN__* hRgn = NativeMethods.CreateRectRgn(0, 0, 0, 0);
      int regionType = NativeMethods.GetWindowRgn(this.HwndInternal, hRgn);
      NativeMethods.DeleteObject(hRgn);
      // A window that has no region, or only a simple rectangular one, returns a type other than 3
      // and counts as opaque.
      return regionType == 3 /* COMPLEXREGION */;
    }

    /// <summary>
    /// Returns false when no image is held; otherwise it disposes the image through
    /// DisposableHelper and returns true.
    /// </summary>
    public override bool DisposeScreenImage() {
      if (this._Image == null)
        return false;

      DisposableHelper.Dispose(ref this._Image);
      return true;
    }
  } // end class HwndTargetInfo
} // end namespace Solveto.ClickRecorder
