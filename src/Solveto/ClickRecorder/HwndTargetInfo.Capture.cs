using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using Solveto.Collection;
using Solveto.Win32;

namespace Solveto.ClickRecorder {
  /// <summary>How an HWND came into a target chain.</summary>
  public enum HwndTargetInfoType {
    Default = 0,
    Point,
    Parent,
    Owner,
    Child,
    Desktop,
    Msaa,
  }

  /// <summary>The part of <see cref="HwndTargetInfo"/> that queries the window from user32.</summary>
  public unsafe partial class HwndTargetInfo {
    // pointer fields are [NonSerialized]; BinaryFormatter keeps the handles through these IntPtr copies.
    private IntPtr _hWndValue;
    private IntPtr _hWndParentValue;
    private IntPtr _hWndOwnerValue;

    [OnSerializing]
    private void OnSerializingHandles(StreamingContext context) {
      _hWndValue = new IntPtr(_hWnd);
      _hWndParentValue = new IntPtr(_hWndParent);
      _hWndOwnerValue = new IntPtr(_hWndOwner);
    }

    [OnDeserialized]
    private void OnDeserializedHandles(StreamingContext context) {
      if (_hWnd == null) _hWnd = (HWND__*)_hWndValue.ToPointer();
      if (_hWndParent == null) _hWndParent = (HWND__*)_hWndParentValue.ToPointer();
      if (_hWndOwner == null) _hWndOwner = (HWND__*)_hWndOwnerValue.ToPointer();
    }

    public static HwndTargetInfo FromHwnd(HWND__* hWnd) {
      HwndTargetInfo t;
      if (hWnd == NativeMethods.GetDesktopWindow())
        t = new DesktopTargetInfo();
      else if (MsgBoxTargetInfo.IsMessageBox(hWnd))
        t = new MsgBoxTargetInfo();
      else
        t = new HwndTargetInfo();
      t.CaptureHwnd(hWnd);
      return t;
    }

    /// <summary>Reads the window's class, text, styles and bounds. Throws a Win32Exception (1400) for a dead window.</summary>
    protected virtual void CaptureHwnd(HWND__* hWnd) {
      tagRECT rc;
      if (NativeMethods.GetWindowRect(hWnd, &rc) == 0) {
        int err = Marshal.GetLastWin32Error();
        if (err == 0 || NativeMethods.IsWindow(hWnd) == 0)
          err = Win32ErrorCode.ERROR_INVALID_WINDOW_HANDLE;
        throw new Win32Exception(err);
      }
      this._hWnd = hWnd;
      this._WindowBounds = GdiHelper.ToRectangle(&rc);
      this._ExtendedFrameBounds = GetExtendedFrameBounds(hWnd, this._WindowBounds);

      var desktop = NativeMethods.GetDesktopWindow();
      if (hWnd != desktop) {
        HWND__* parent = NativeMethods.GetAncestor(hWnd, NativeMethods.GA_PARENT);
        this._hWndParent = parent == desktop ? null : parent;
        this._hWndOwner = NativeMethods.GetWindow(hWnd, NativeMethods.GW_OWNER);
      }

      var sb = new StringBuilder(256);
      if (NativeMethods.GetClassNameW(hWnd, sb, sb.Capacity) > 0)
        this._ClassName = sb.ToString();
      sb.Length = 0;
      if (NativeMethods.RealGetWindowClassW(hWnd, sb, (uint)sb.Capacity) > 0)
        this._RealClassName = sb.ToString();
      this._ClassStyle = NativeMethods.GetClassLongW(hWnd, NativeMethods.GCL_STYLE);
      this._Style = unchecked((uint)NativeMethods.GetWindowLongW(hWnd, NativeMethods.GWL_STYLE));
      this._StyleEx = unchecked((uint)NativeMethods.GetWindowLongW(hWnd, NativeMethods.GWL_EXSTYLE));

      int len = NativeMethods.GetWindowTextLengthW(hWnd);
      if (len > 0) {
        var text = new StringBuilder(len + 1);
        NativeMethods.GetWindowTextW(hWnd, text, text.Capacity);
        this._Text = TextSettings.RemoveInvalidChars(text.ToString());
      }
    }

    private static Rectangle GetExtendedFrameBounds(HWND__* hWnd, Rectangle windowBounds) {
      if (Dwm.IsCompositionEnabled) {
        try {
          tagRECT rc;
          if (DwmGetWindowAttribute(hWnd, 9 /* DWMWA_EXTENDED_FRAME_BOUNDS */, &rc, sizeof(tagRECT)) >= 0)
            return GdiHelper.ToRectangle(&rc);
        } catch (DllNotFoundException) {
        } catch (EntryPointNotFoundException) {
        }
      }
      return windowBounds;
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmGetWindowAttribute(HWND__* hwnd, int dwAttribute, void* pvAttribute, int cbAttribute);

    /// <summary>Adds the desktop window at the end of the chain.</summary>
    public static HwndTargetInfo AddDesktop(TargetInfoCollection rgtgt) {
      var desktop = rgtgt.OfType<HwndTargetInfo>().FirstOrDefault(t => t.IsDesktop);
      if (desktop != null)
        return desktop;
      desktop = FromHwnd(NativeMethods.GetDesktopWindow(), HwndTargetInfoType.Desktop);
      rgtgt.Add(desktop);
      return desktop;
    }

    /// <summary>
    /// Adds the parents (or, for top-level windows, the owners) of this window after it, a screen after the
    /// top-level window and the desktop at the end.
    /// </summary>
    public void AddParentHwnds(Point pt) {
      if (this.IsDesktop)
        return;
      var desktop = NativeMethods.GetDesktopWindow();
      HwndTargetInfo current = this;
      for (; ; ) {
        if (current.IsParentWindowNull && !current.IsDesktop && !(current.Next is ScreenTargetInfo))
          ScreenTargetInfo.AddScreen(current);

        HwndTargetInfoType type = HwndTargetInfoType.Parent;
        HWND__* h = current.HwndParentInternal;
        if (h == null) {
          h = current.HwndOwnerInternal;
          type = HwndTargetInfoType.Owner;
        }
        if (h == null || h == desktop)
          break;
        try {
          current = current.FindHwndOrInsertAfterSelf(h, type);
        } catch (Exception ex) {
          if (!Win32Error.IsWin32(ex, Win32ErrorCode.ERROR_INVALID_WINDOW_HANDLE))
            throw;
          break;
        }
      }
      var list = this.List;
      if (list != null)
        AddDesktop(list);
    }

    /// <summary>Inserts, before this window, the visible child windows under the screen point pt.</summary>
    public void InsertChildHwnds(Point pt) {
      HwndTargetInfo current = this;
      for (; ; ) {
        HWND__* hWnd = current.HwndInternal;
        if (hWnd == null)
          break;
        tagPOINT ptClient = new tagPOINT(pt.X, pt.Y);
        if (!current.IsDesktop && NativeMethods.ScreenToClient(hWnd, &ptClient) == 0)
          break;
        HWND__* child = NativeMethods.ChildWindowFromPointEx(hWnd, ptClient, NativeMethods.CWP_SKIPINVISIBLE | NativeMethods.CWP_SKIPTRANSPARENT);
        if (child == null || child == hWnd)
          break;
        try {
          current = current.FindHwndOrInsertBeforeSelf(child, HwndTargetInfoType.Child);
        } catch (Exception ex) {
          if (!Win32Error.IsWin32(ex, Win32ErrorCode.ERROR_INVALID_WINDOW_HANDLE))
            throw;
          break;
        }
      }
    }
  }

  /// <summary>The desktop window (class "#32769"), the last window of every chain.</summary>
  [Serializable]
  [DataContract]
  public class DesktopTargetInfo : HwndTargetInfo {
    public DesktopTargetInfo() {
    }
  }

  /// <summary>A message box: a dialog ("#32770") with the message text control (id 0xFFFF).</summary>
  [Serializable]
  [DataContract]
  public unsafe class MsgBoxTargetInfo : HwndTargetInfo {
    private const int IDC_MESSAGE_TEXT = 0xFFFF;

    [DataMember(Name = "MessageText")]
    private string _MessageText;

    public MsgBoxTargetInfo() {
    }

    public static bool IsMessageBox(HWND__* hWnd) {
      var sb = new StringBuilder(16);
      if (NativeMethods.GetClassNameW(hWnd, sb, sb.Capacity) <= 0
        || !String.Equals(sb.ToString(), "#32770", StringComparison.Ordinal))
        return false;
      return NativeMethods.GetDlgItem(hWnd, IDC_MESSAGE_TEXT) != null;
    }

    protected override void CaptureHwnd(HWND__* hWnd) {
      base.CaptureHwnd(hWnd);
      HWND__* hText = NativeMethods.GetDlgItem(hWnd, IDC_MESSAGE_TEXT);
      if (hText != null) {
        int len = NativeMethods.GetWindowTextLengthW(hText);
        var sb = new StringBuilder(Math.Max(len, 0) + 1);
        NativeMethods.GetWindowTextW(hText, sb, sb.Capacity);
        _MessageText = TextSettings.RemoveInvalidChars(sb.ToString());
      }
    }

    /// <summary>Text of the message.</summary>
    public string MessageText {
      get { return _MessageText; }
    }

    public override string RoleText {
      get { return TextSettings.RoleTextMessageBox; }
    }
  }
}
