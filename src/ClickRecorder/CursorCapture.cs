/*
 * Keeps one shared CursorCapture per distinct cursor handle in a static list sorted by handle, and
 * draws a captured cursor into a Graphics or DeviceContext at a point, shifted by the cursor's
 * hotspot. Capture builds a new instance and looks it up by binary search. A new handle has its
 * images captured and is added; a duplicate is discarded in favour of the stored entry. Disposing
 * an instance deletes the mask and color bitmaps in its icon info and removes it from the list.
 * DisposeAll detaches the list before disposing each entry. Each draw builds a temporary icon from
 * the icon info and destroys it again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace ClickRecorder
{
   public unsafe partial class CursorCapture : DisposableObject, IComparable
   {
      private const uint DI_NORMAL = 0x0003;

      private HICON__* CursorHandle;
      private _ICONINFO* _pIconInfo;

      private static byte GetCursorApiMode = 0;

      /// <summary>
      /// Created lazily by Capture and re-sorted after every Add, because BinarySearch and
      /// DisposeCapture rely on CompareTo order; DisposeAll resets it to null.
      /// </summary>
      private static List<CursorCapture> _CursorCaptures;

      // static/public 

      // (CursorCapture*)Capture({HICON__}hCursor)
      public static CursorCapture Capture(HICON__* hCursor)
      {
         CursorCapture cc = null;

         // A null handle returns null without creating the list entry or an instance.
         if (hCursor == null) return null;

         List<CursorCapture> v = _CursorCaptures;
         if (v == null)
         {
            v = new List<CursorCapture>();
            _CursorCaptures = v;
         }


         cc = new CursorCapture(hCursor);   // throw
         try
         {

            // int BinarySearch(CursorCapture)
            int k = _CursorCaptures.BinarySearch(cc);

            // A negative k means no entry has this handle yet, so images are captured before the
            // entry joins the list and a failure never leaves it there.
            if (k < 0)
            {
               cc.CaptureImages();

               v.Add(cc);
               v.Sort();
            }
            else {
               // Clearing the handle first makes DisposeCapture skip the list lookup, which would
               // otherwise find and remove the stored entry with the same handle.
               cc.CursorHandle = null;   // !!!
               cc.Dispose();
               cc = v[k];
            }
         }
         catch (Exception)
         {
            if (cc != null)
            {
               // For the same reason, a failed capture is disposed without touching the list.
               cc.CursorHandle = null;   // !!!

               cc.Dispose();
            }
            throw;
         }

         return cc;
      }

      // protected

      // ~CursorCapture()
      private void DisposeCapture()
      {
         // The bitmaps are deleted and their fields nulled, so a second call deletes nothing
         // twice.
         _ICONINFO* pIconInfo = this._pIconInfo;

         if (pIconInfo != null)
         {

            HBITMAP__* obj;

            if ((obj = pIconInfo->hbmMask) != null)
            {
               Module1.DeleteObject(obj);
               pIconInfo->hbmMask = null;
            }

            if ((obj = pIconInfo->hbmColor) != null)
            {
               Module1.DeleteObject(obj);
               pIconInfo->hbmColor = null;
            }
         }

         // Remove from list

         List<CursorCapture> v = _CursorCaptures;
         // Only an instance that still holds its handle is looked up and removed; duplicates and
         // entries disposed by DisposeAll skip this.
         if (this.CursorHandle != null && v != null)
         {
            int k = v.BinarySearch(this);

            if (k >= 0)
            {
               v.RemoveAt(k);
            }

            this.CursorHandle = null;
         }
      }

      public static void DisposeAll()
      {

         List<CursorCapture> v = _CursorCaptures;
         if (v != null)
         {
            // The field is cleared before disposal, so each entry's DisposeCapture sees no list
            // and the enumerated list is not modified during the loop.
            _CursorCaptures = null;

            IDisposable disp;
            IEnumerator iter = v.GetEnumerator();
            if (iter.MoveNext())
            {
               do
               {
                  disp = (IDisposable)iter.Current;
                  if (disp != null)
                  {
                     disp.Dispose();
                  }
               }
               while (iter.MoveNext());
            }
         }
      }

      // IComparable

      // (int)CompareTo(object)
      public virtual int CompareTo(object obj)
      {
         CursorCapture cc = (CursorCapture)obj;
         // Orders captures by handle value; zero means the same handle.
         return (int)((long)CursorHandle - (long)cc.CursorHandle);
      }

      // public 

      // (HICON)CreateIcon()
      private HICON__* CreateIcon()
      {

         // Each call creates a new icon that the caller must destroy.
         HICON__* hicon = Module1.CreateIconIndirect(_pIconInfo);
         if (hicon == null) Module1.ThrowWin32Exception("CreateIconIndirect");

         return hicon;
      }

      // (Rectangle)GetBounds(Point)
      public Rectangle GetBounds(Point pt)
      {

         // The box has the system cursor size, with its top-left at the point minus the hotspot.
         // For example, point (100,50) with hotspot (4,2) gives a top-left of (96,48).
         Size sz = System.Windows.Forms.SystemInformation.CursorSize;

         _ICONINFO* pIconInfo = this._pIconInfo;
         pt.X = pt.X - pIconInfo->xHotspot;
         pt.Y = pt.Y - pIconInfo->yHotspot;

         return new Rectangle(pt, sz);
      }

      // this->Draw(Graphics, Point)
      public void Draw(Graphics g, Point pt)
      {

         _ICONINFO* pIconInfo = this._pIconInfo;
         pt.X = pt.X - pIconInfo->xHotspot;
         pt.Y = pt.Y - pIconInfo->yHotspot;

                     // The corners are mapped through the Graphics transform because drawing
                     // through the raw HDC from GetHdc does not apply it. For example, a scale of
                     // 2 turns a 32-pixel cursor into a 64-pixel one.
                     System.Drawing.Drawing2D.Matrix m = g.Transform;
                     
                     Point[] pp = { pt, pt };
                     Size sz = System.Windows.Forms.SystemInformation.CursorSize;
                     pp[1].X += sz.Width;
                     pp[1].Y += sz.Height;
                     m.TransformPoints(pp);

                     pt = pp[0];
                     sz.Width = pp[1].X - pp[0].X;
                     sz.Height = pp[1].Y - pp[0].Y;

         // The HDC is released in the outer finally, and the temporary icon is destroyed before
         // that release even when drawing fails.
         IntPtr ptr = g.GetHdc();
         try
         {
            HDC__* hDC = (HDC__*)ptr.ToPointer();

            HICON__* hicon = CreateIcon();
            try
            {
               // Draws an icon or cursor into the specified device context(DC),
               // performing the color - matching and stretching or compressing, as necessary.
               Module1.DrawIconEx(hDC, pt.X, pt.Y, hicon, sz.Width, sz.Height, 0u, null, DI_NORMAL);
            }
            finally
            {
               if (Module1.DestroyIcon(hicon) == 0) Module1.ThrowWin32Exception("::DestroyIcon(hicon)");
            }
         }
         finally
         {
            g.ReleaseHdc(ptr);
         }
      }

      // this->Draw({DeviceContext&}dc, int, int)
      public void Draw(DeviceContext dc, Point pt)
      {

         // Unlike the Graphics overload, this draws at the icon's natural size with no transform,
         // only offset by the hotspot.
         HICON__* hicon = Module1.CreateIconIndirect(_pIconInfo);
         if (hicon == null) Module1.ThrowWin32Exception("CreateIconIndirect");
         try
         {
            _ICONINFO* pIconInfo = this._pIconInfo;
            dc.DrawIcon(pt.X - pIconInfo->xHotspot, pt.Y - pIconInfo->yHotspot, hicon);
         }
         finally
         {
            if (Module1.DestroyIcon(hicon) == 0) Module1.ThrowWin32Exception("::DestroyIcon(hicon)");
         }
      }

      // -- Dispose() --
      protected override void Dispose(bool bManaged)
      {
         // Managed disposal frees the capture before the base class runs, even when DisposeCapture
         // throws.
         if (bManaged)
         {
            try
            {
               DisposeCapture();
            }
            finally
            {
               base.Dispose(true);
            }
         }
         else base.Dispose(false);
      }
   }
}
