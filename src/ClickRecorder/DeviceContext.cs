/*
 * Wraps a GDI memory device context together with its bitmap, an optional captured system palette
 * and a DIB, all sized by an area rectangle whose top-left becomes the bitmap's pixel origin.
 * Callers set or grow AreaRectangle first. CreateBitmap then builds either a compatible DDB from
 * another context's HDC or a DIB section from that context's DIB. The DDB path selects the bitmap
 * into a new memory DC, shifts the viewport so the area's corner lands at 0,0 and clears it.
 * ConvertToDib swaps the DDB for a DIB. The drawing methods forward to GDI on the held HDC and
 * raise a Win32 exception when GDI reports failure. Disposal releases every handle and allocation
 * the instance owns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ClickRecorder
{
   public unsafe partial class DeviceContext : DisposableObject
   {
      /// <summary>
      /// The standard GDI constants of the same names, used for background mode, device capability
      /// queries and the copy raster operation.
      /// </summary>
      private const int TRANSPARENT = 1;
      private const int OPAQUE = 2;
      private const int RASTERCAPS = 38;
      private const int RC_PALETTE = 0x0100;
      private const int BITSPIXEL = 12;
      private const int PLANES = 14;
      private const uint SRCCOPY = 0x00CC0020;

      /// <summary>
      /// Both handles are owned here and freed by DisposeBitmapDdb; after CreateBitmapDdb the
      /// bitmap is selected into the DC.
      /// </summary>
      private HDC__* hDC;
      private HBITMAP__* hBitmap;

      /// <summary>
      /// The logical palette is allocated by CaptureSystemPalette; the palette handle is created
      /// from it lazily by GetHPALETTE.
      /// </summary>
      private tagLOGPALETTE* _pLogPalette;
      private HPALETTE__* _hPalette;

      /// <summary>
      /// Defines the bitmap size and the coordinate offset applied by SetOrigin.
      /// </summary>
      private Rectangle _AreaRectangle;

      /// <summary>
      /// A single static brush shared by all instances, created when the type is initialized.
      /// </summary>
      private static HBRUSH__* hbrBackground = Module1.CreateSolidBrush(0xA56E3A);
      /// <summary>
      /// Zero means RopCapture has not computed the value yet.
      /// </summary>
      private static uint dwRopCapture = 0;

      private tagBITMAPINFO* pbmi;
      // BitmapDib
      private Gdi.BitmapDib pdib;



      private void DisposeAll()
      {

         // Releases the DDB, palette and bitmap info first, then the DIB if one exists.
         DisposeBitmapDdb();

         if (pdib != null)
         {
            pdib.Dispose();
            pdib = null;
         }
      }

      // public 

      // (bool)CanGetHdc()
      public bool CanGetHdc
      {
         get
         {
            // False before CreateBitmapDdb, after ConvertToDib and after disposal.
            return (hDC != null);
         }
      }

      // (HDC)GetHdc()
      public HDC__* GetHdc()
      {
         return hDC;
      }

      public override string ToString()
      {
         List<string> ss = new List<string>();

         if (hDC != null) ss.Add("HDC");
         if (hBitmap != null) ss.Add("DDB");
         if (pdib != null) ss.Add("DIB");

         // For example, an instance holding a DC and a DDB prints as "DeviceContext(HDC, DDB)".
         return GetType().Name + "(" + string.Join(", ", ss.ToArray()) + ")";
      }

      // (void)CreateCompatibleDC(HDC)
      public void CreateCompatibleDC(HDC__* hdcSrc)
      {

         HDC__* _hDC = Module1.CreateCompatibleDC(hdcSrc);

         // The field is assigned before the check, so a failure leaves hDC null.
         this.hDC = _hDC;
         if (_hDC == null) Module1.ThrowWin32Exception("CreateCompatibleDC");
      }

      // (void)CreateBitmap(DeviceContext)
      public void CreateBitmap(DeviceContext dc)
      {
         if (dc == null) throw new ArgumentNullException("dc");
         // An empty area throws before anything is created.
         CheckAreaIsNotEmpty();

         HDC__* hdcSrc = dc.hDC;
         // The source's HDC takes precedence. A source with neither an HDC nor a DIB leaves this
         // instance unchanged and raises no error.
         if (hdcSrc != null)
         {
            CreateBitmapDdb(hdcSrc);
         }
         else if (dc.pdib != null)
         {
            CreateBitmapDibSection(dc);
         }
      }

      // (void)CreateBitmapDdb(HDC)
      public void CreateBitmapDdb(HDC__* hdcSrc)
      {

         if (hdcSrc == null) throw new ArgumentNullException("hdcSrc");
         Rectangle rect = _AreaRectangle;

         if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
         {

            throw new InvalidOperationException();
         }

         // Earlier DDB resources are freed first, so repeated calls replace them.
         DisposeBitmapDdb();


         try
         {
            // Creates memory device context (DC) compatible with the specified device.
            CreateCompatibleDC(hdcSrc);   // throw


            // The bitmap is created against hdcSrc rather than the new memory DC, so it takes the
            // source's color format instead of the memory DC's default monochrome bitmap.
            HBITMAP__* _hbmp = Module1.CreateCompatibleBitmap(hdcSrc, rect.Width, rect.Height);
            // Stored before the null check so the catch block's DisposeBitmapDdb sees whatever was
            // created.
            this.hBitmap = _hbmp;
            if (_hbmp == null) Module1.ThrowWin32Exception("this->hBitmap = ::CreateCompatibleBitmap(hdcSrc, rect.Width, rect.Height)");

            // Selects an object into the specified device context (DC). The new object replaces the previous object of the same type.
            if (Module1.SelectObject(hDC, hBitmap) == null) Module1.ThrowWin32Exception("::SelectObject(this->hDC, this->hBitmap)");

            // The viewport moves by minus the area's location. With an area at (200,100), drawing
            // at (200,100) lands on bitmap pixel (0,0).
            SetOrigin(0, 0);

            Clear();
         }
         catch (Exception)
         {
            // Any failure frees the partly built DC and bitmap before the exception propagates.
            DisposeBitmapDdb();
            throw;
         }
      }

      // (HBITMAP)GetBitmap()
      public HBITMAP__* GetBitmap()
      {
         return hBitmap;
      }


      // (void)DisposeBitmap()
      public void DisposeBitmap()
      {
         DisposeBitmapDdb();
         if (pdib != null)
         {
            pdib.Dispose();
            pdib = null;
         }
      }

      // protected

      // (void)DisposeBitmapDdb()
      protected void DisposeBitmapDdb()
      {

         // The DC is deleted before the bitmap because GDI does not delete a bitmap that is still
         // selected into a DC.
         HDC__* hdc = this.hDC;
         if (hdc != null)
         {
            Module1.DeleteDC(hdc);
            this.hDC = null;
         }

         HBITMAP__* hbmp = this.hBitmap;
         if (hbmp != null)
         {
            Module1.DeleteObject(hbmp);
            this.hBitmap = null;
         }

         HPALETTE__* hpal = this._hPalette;
         if (hpal != null)
         {
            Module1.DeleteObject(hpal);
            this._hPalette = null;
         }

         tagLOGPALETTE* _plp = this._pLogPalette;
         if (_plp != null)
         {
            // The palette was allocated with Module1.new, so it is freed with Module1.delete; the
            // bitmap info is freed with GlobalFree.
            Module1.delete(_plp);
            this._pLogPalette = null;
         }

         tagBITMAPINFO* pbmi = this.pbmi;
         if (pbmi != null)
         {
            Module1.GlobalFree(pbmi);
            this.pbmi = null;
         }
      }

      // (void)ConvertToDib()
      protected void ConvertToDib()
      {

         // The palette handle is obtained before DisposeBitmapDdb deletes it. Afterwards only the
         // DIB remains, so CanGetHdc is false.
         pdib = new Gdi.BitmapDib(hDC, hBitmap, GetHPALETTE());
         DisposeBitmapDdb();
      }

      // (void)DisposeBitmapDib()
      protected void DisposeBitmapDib()
      {
         if (pdib != null)
         {
            pdib.Dispose();
            pdib = null;
         }
      }

      // static/public 

      // (Rectangle)ConvertRect({tagRECT*}prc)
      public static System.Drawing.Rectangle ConvertRect(tagRECT* prc)
      {
         // Right and bottom map straight across, so the Rectangle width equals right minus left.
         return System.Drawing.Rectangle.FromLTRB(prc->left, prc->top, prc->right, prc->bottom);
      }

      // (void)SetRect(tagRECT*, Rectangle)
      public static void SetRect(tagRECT* prc, Rectangle rect)
      {
         Module1.SetRect(prc, rect.Left, rect.Top, rect.Right, rect.Bottom);
      }

      public Rectangle AreaRectangle
      {
         get
         {
            return _AreaRectangle;
         }
         set
         {
            _AreaRectangle = value;
         }
      }

      // (tagRECT*)AreaRECT
      [System.Runtime.CompilerServices.IndexerName("AreaRECT")]
      public tagRECT* this[tagRECT* c]
      {
         get
         {
            // Fills the caller's RECT with the area and returns the same pointer, with right and
            // bottom exclusive as in Rectangle.
            tagRECT* rc = c;
            Rectangle r = _AreaRectangle;

            rc->left = r.Left;
            rc->top = r.Top;
            rc->right = r.Right;
            rc->bottom = r.Bottom;

            return rc;
         }
      }

      // (void)CheckAreaIsNotEmpty()
      public void CheckAreaIsNotEmpty()
      {
         Rectangle r = _AreaRectangle;

         // IsEmpty is true only for the all-zero rectangle, so zero or negative sizes are checked
         // separately.
         if (r.IsEmpty || r.Width <= 0 || r.Height <= 0)
         {

            throw new InvalidOperationException();
         }
      }

      // (void)UnionArea(Rectangle)
      public void UnionArea(Rectangle rect)
      {
         // An empty rectangle is ignored, and an empty area is replaced rather than unioned, so
         // the union never stretches to (0,0). For example, an empty area plus (10,10,5,5) gives
         // (10,10,5,5), and adding (30,10,5,5) then gives (10,10,25,5).
         if (!rect.IsEmpty)
         {

            Rectangle _rect = _AreaRectangle;

            if (_rect.IsEmpty)
            {

               _AreaRectangle = rect;
            }
            else
            {
               _AreaRectangle = System.Drawing.Rectangle.Union(_rect, rect);
            }
         }
      }

      // (void)SetDeviceOrigin(int, int)
      public void SetDeviceOrigin(int x, int y)
      {

         // Passes the origin unchanged, unlike SetOrigin, which first subtracts the area's
         // location.
         if (Module1.SetViewportOrgEx(hDC, x, y, null) == 0) Module1.ThrowWin32Exception("::SetViewportOrgEx(this->hDC, x, y, NULL)");
      }

      // (void)SetOrigin(int, int)
      public void SetOrigin(int x, int y)
      {

         Rectangle r = _AreaRectangle;

         Point p = r.Location;
         y -= p.Y;
         x -= p.X;

         if (Module1.SetViewportOrgEx(hDC, x, y, null) == 0) Module1.ThrowWin32Exception("::SetViewportOrgEx(this->hDC, x, y, NULL)");
      }

      // (int)GetDeviceCaps(int)
      public int GetDeviceCaps(int nIndex)
      {

         return Module1.GetDeviceCaps(hDC, nIndex);
      }

      // (void*)SelectObject(void*)
      public void* SelectObject(void* h)
      {

         return Module1.SelectObject(hDC, h);
      }

      public int SetBkMode(int iBkMode)
      {

         // Returns the previous mode; a zero return is treated as failure.
         if ((iBkMode = Module1.SetBkMode(hDC, iBkMode)) == 0) Module1.ThrowWin32Exception("iBkMode = ::SetBkMode(this->hDC, iBkMode)");
         return iBkMode;
      }
      public bool IsBackModeTransparent
      {
         set
         {
            int iBkMode = value ? TRANSPARENT : OPAQUE;
            if (Module1.SetBkMode(hDC, iBkMode) == 0) Module1.ThrowWin32Exception("iBkMode = ::SetBkMode(this->hDC, iBkMode)");
         }
      }

      // (HPALETTE)GetHPALETTE()
      private HPALETTE__* GetHPALETTE()
      {

         // Returns null when no palette has been captured. The created handle is cached and later
         // deleted by DisposeBitmapDdb.
         HPALETTE__* hPalette = this._hPalette;
         if (hPalette == null)
         {
            tagLOGPALETTE* plp = this._pLogPalette;
            if (plp != null)
            {
               hPalette = Module1.CreatePalette(plp);
               if (hPalette == null) Module1.ThrowWin32Exception("hpal = ::CreatePalette(plp)");

               this._hPalette = hPalette;
            }
         }
         return hPalette;
      }

      // (void)CaptureSystemPalette(HDC)
      private void CaptureSystemPalette(HDC__* hDC)
      {

         if (hDC == null) throw new ArgumentNullException("h");
         // Capturing twice throws InvalidOperationException; a device without palette support
         // captures nothing.
         if (_pLogPalette == null && _hPalette == null)
         {

            if ((Module1.GetDeviceCaps(hDC, RASTERCAPS) & RC_PALETTE) != 0)
            {

               tagLOGPALETTE* plp;

               ushort palNumEntries;

               int rBits, colors;

               rBits = Module1.GetDeviceCaps(hDC, BITSPIXEL);

               // The entry count is 2 to the power of bits per pixel, times the number of planes.
               // For example, 8 bits and 1 plane give 256 entries.
               colors = (1 << rBits) * Module1.GetDeviceCaps(hDC, PLANES);


               plp = (tagLOGPALETTE*)Module1.@new((uint)(sizeof(tagLOGPALETTE) + sizeof(tagPALETTEENTRY) * colors));

               if (plp == null)
               {
                  throw new OutOfMemoryException();
               }
               try
               {
                  // LOGPALETTE requires this version value.
                  plp->palVersion = 0x0300;

                  palNumEntries = (ushort)Module1.GetSystemPaletteEntries(hDC, 0u, (uint)colors, &plp->palPalEntry);

                  plp->palNumEntries = palNumEntries;

                  // Zero entries count as failure, and the catch block frees the allocation before
                  // rethrowing.
                  if (palNumEntries == 0)
                     Module1.ThrowWin32Exception("plp->palNumEntries = ::GetSystemPaletteEntries(h, 0, colors, plp->palPalEntry)");
               }
               catch (Exception)
               {
                  Module1.delete(plp);
                  throw;
               }

               this._pLogPalette = plp;
            }
         }
         else
         {
            throw new InvalidOperationException();
         }
      }


      // this->SelectAndRealizePalette()
      public void SelectAndRealizePalette()
      {
         this.SelectAndRealizePalette(GetHPALETTE());
      }

      // this->SelectAndRealizePalette(DeviceContext)
      public void SelectAndRealizePalette(DeviceContext dc)
      {
         this.SelectAndRealizePalette(dc.GetHPALETTE());
      }

      // (HPALETTE)SelectAndRealizePalette(HPALETTE)
      private HPALETTE__* SelectAndRealizePalette(HPALETTE__* hpal)
      {

         // Without a palette nothing is selected and null is returned.
         if (hpal == null) return null;

         // The palette is selected as a foreground palette (third argument 0) and returns the
         // previously selected one.
         HPALETTE__* res = Module1.SelectPalette(hDC, hpal, 0);
         if (res == null) Module1.ThrowWin32Exception("SelectPalette");

         // RealizePalette signals failure with the all-ones value.
         if (Module1.RealizePalette(hDC) == uint.MaxValue) Module1.ThrowWin32Exception("RealizePalette");
         return res;
      }

      // (uint)RopCapture
      private static uint RopCapture
      {
         get
         {

            // The value is computed once: SRCCOPY, plus the 0x40000000 flag on OS major version 5
            // or later.
            if (dwRopCapture == 0)
            {

               dwRopCapture = SRCCOPY;

               if (System.Environment.OSVersion.Version.Major >= 5)
               {
                  dwRopCapture |= 0x40000000;
               }
            }

            return dwRopCapture;

         }
      }


      // (void)DrawIcon(int, int, HICON)
      public void DrawIcon(int x, int y, HICON__* hicon)
      {
         Module1.DrawIcon(hDC, x, y, hicon);
      }

      // this->FillRect(RECT&, HBRUSH&)
      public void FillRect(tagRECT* rc, HBRUSH__* hbr)
      {
         if (Module1.FillRect(hDC, rc, hbr) == 0) Module1.ThrowWin32Exception("::FillRect(this->hDC, &rc, hbr)");
      }

      // (void)RoundRect(Rectangle, int)
      public void RoundRect(Rectangle rect, int r)
      {
         int nLeftRect = rect.Left;
         int nTopRect = rect.Top;
         int nRightRect = rect.Right;
         int nBottomRect = rect.Bottom;

         if (Module1.RoundRect(hDC, nLeftRect, nTopRect, nRightRect, nBottomRect, r, r) == 0) Module1.ThrowWin32Exception("::RoundRect(this->hDC, left, top, right, bottom, width, height)");
      }

      // (void)RoundRect(int, int, int, int, int and int)
      public void RoundRect(int left, int top, int right, int bottom, int width, int height)
      {
         if (Module1.RoundRect(hDC, left, top, right, bottom, width, height) == 0) Module1.ThrowWin32Exception("::RoundRect(this->hDC, left, top, right, bottom, width, height)");
      }

      // (void)Ellipse(int, int, int, int)
      public void Ellipse(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect)
      {
         if (Module1.Ellipse(hDC, nLeftRect, nTopRect, nRightRect, nBottomRect) == 0) Module1.ThrowWin32Exception("::Ellipse(this->hDC, nLeftRect, nTopRect, nRightRect, nBottomRect)");
      }

      // (void)Circle(Point, int)
      public void Circle(Point center, int r)
      {
         int nLeftRect = center.X - r;
         int nTopRect = center.Y - r;
         int nRightRect = center.X + r;
         int nBottomRect = center.Y + r;

         if (Module1.Ellipse(hDC, nLeftRect, nTopRect, nRightRect, nBottomRect) == 0)
            Module1.ThrowWin32Exception("::Ellipse(this->hDC, nLeftRect, nTopRect, nRightRect, nBottomRect)");
      }

      // (void)SetTextColor(COLORREF)
      public void SetTextColor(uint color)
      {
         // SetTextColor signals failure with the all-ones value.
         if (Module1.SetTextColor(hDC, color) == uint.MaxValue) Module1.ThrowWin32Exception("SetTextColor");
      }

      // (UINT)SetTextAlign(UINT)
      public uint SetTextAlign(uint fMode)
      {
         // Returns the previous alignment; the all-ones value signals failure.
         if ((fMode = Module1.SetTextAlign(hDC, fMode)) == uint.MaxValue) Module1.ThrowWin32Exception("SetTextAlign");
         return fMode;
      }

      // (void)TextOutA(Point, sbyte*)
      public void TextOutA(Point pt, sbyte* sz)
      {

         // The length comes from lstrlenA, so sz must be a null-terminated ANSI string.
         if (Module1.TextOutA(hDC, pt.X, pt.Y, sz, Module1.lstrlenA(sz)) == 0) Module1.ThrowWin32Exception("::TextOut(this->hDC, nXStart, nYStart, sz, cch)");
      }

      // (void)TextOutA(int, int, sbyte*)
      public void TextOutA(int nXStart, int nYStart, sbyte* sz)
      {

         if (Module1.TextOutA(hDC, nXStart, nYStart, sz, Module1.lstrlenA(sz)) == 0) Module1.ThrowWin32Exception("::TextOut(this->hDC, nXStart, nYStart, sz, cch)");
      }

      // (void)TextOutA(int, int, sbyte*, int)
      public void TextOutA(int nXStart, int nYStart, sbyte* sz, int cch)
      {

         if (Module1.TextOutA(hDC, nXStart, nYStart, sz, cch) == 0) Module1.ThrowWin32Exception("::TextOut(this->hDC, nXStart, nYStart, sz, cch)");
      }


      // (void)DrawText(sbyte*, tagRECT*, UINT)
      public void DrawText(sbyte* sz, tagRECT* lpRect, uint uFormat)
      {
         // A count of -1 makes DrawTextA measure the null-terminated string itself.
         if (Module1.DrawTextA(hDC, sz, -1, lpRect, uFormat) == 0) Module1.ThrowWin32Exception("::DrawText(this->hDC, sz, -1, lpRect, uFormat)");
      }

      // (Image)CreateImage()
      public Image CreateImage()
      {

         // Returns null when no DDB exists, for example after ConvertToDib. FromHbitmap copies the
         // bitmap, so hBitmap stays owned by this instance.
         if (hBitmap != null)
         {
            return Image.FromHbitmap(new IntPtr(hBitmap), new IntPtr(GetHPALETTE()));
         }
         return null;
      }

      // protected

      // -- Dispose() --
      protected override void Dispose(bool bManaged)
      {
         // Managed disposal releases all GDI resources before the base class runs, even when one
         // release throws.
         if (bManaged)
         {
            try
            {
               DisposeAll();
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
