/*
 * Groups a run of recorded capture items under a new parent item, then works out from the children
 * which child best identifies the target of the grouped action and what text names it. The
 * constructor hands the group to the first item's Insert, clears the checked state of the range
 * and moves the range under the group. PrimaryChild walks the direct children from last to first
 * and fills slots for window, control, mouse and menu items. It then picks one slot by the group's
 * type and may swap it for a matching state or value change item through FindChangeFor. Name reads
 * PrimaryChild and asks the current TextGenerator to phrase a click, a drag or a menu click. When
 * a menu target has no name or role, Name rebuilds the menu path from earlier popup items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ClickRecorder
{
   public class CaptureGroupItem : CaptureItem
   {

      public CaptureGroupItem(CaptureItemType type, CaptureItem itemFrom, CaptureItem itemTo) :
         base(type)
      {
         // fSuccess becomes true only after every step has run, so an exception from Insert,
         // SetCheckedRange or MoveToChildren makes the finally block dispose the half-built group
         // through the base class.
         bool fSuccess = false;

         try
         {
            itemFrom.Insert(this);
            // The group inherits DrawOverPrevItem from its first item; the flag is only ever
            // raised here, never cleared.
            if (itemFrom.DrawOverPrevItem)
               DrawOverPrevItem = true;

            this.Checked = true;

            // The group marks itself checked first, passes the range itemFrom..itemTo to
            // SetCheckedRange with false, and only then moves that range under itself.
            CaptureItem.SetCheckedRange(itemFrom, itemTo, false);
            this.MoveToChildren(itemFrom, itemTo);

            fSuccess = true;
         }
         finally
         {
            if (!fSuccess) base.Dispose(true);
         }

      }


      public override CaptureItem PrimaryChild
      {
         get {
            // A detached group has no primary child.
            if(IsAttached == false) return null;


            CaptureControlItem oiWindow = null;
            CaptureControlItem oiControl = null;
            CaptureControlItem clMouse = null;
            CaptureGroupItem miContextMenu = null;
            CaptureGroupItem miMenu = null;
            bool bWindowIsForeground = false;

            // Only direct children are visited (PrevItem), newest first, so each slot keeps the
            // latest item of its kind and older matches fall into the empty else branches.
            for (CaptureItem od = this.LastChild; od != null; od = od.PrevItem)
            {

               switch(od.CaptureType)
               {
               case CaptureItemType.WindowForeground:
                  if(oiWindow == null)
                     oiWindow = (CaptureControlItem)od;
                  else {
                     // BREAK
                  }

                  break;

               case CaptureItemType.StateChange:
               case CaptureItemType.ValueChange:
                  if(oiControl == null)
                     oiControl = (CaptureControlItem)od;
                  else {
                     // BREAK
                  }

                  break;

               case CaptureItemType.SelectionChange:
               case CaptureItemType.Focus:
               case CaptureItemType.NameChange:
               case CaptureItemType.LocationChange:
               case CaptureItemType.Caret:
               case CaptureItemType.HotTrack:
               case CaptureItemType.TextSelectionChange:
               case CaptureItemType.ScrollingEnd:
                  break;

               case CaptureItemType.MouseDown:
               case CaptureItemType.MouseUp:
                  // MouseDown and MouseUp share one slot, so clMouse is whichever of the two comes
                  // last among the children.
                  if(clMouse == null) clMouse = (CaptureControlItem)od;

                  break;

               case CaptureItemType.MenuPopupStart:
               case CaptureItemType.MenuPopupEnd:
                  if(miContextMenu == null) {
                     // Popup items are cast to CaptureGroupItem, so a popup that is not a group
                     // throws InvalidCastException here.
                     miContextMenu = (CaptureGroupItem)od;
                     // True when no WindowForeground item follows the newest popup item in the
                     // child list, because the scan runs backwards and oiWindow is still empty at
                     // this point.
                     bWindowIsForeground = (oiWindow == null);
                  }
                  else if(miMenu == null) {
                     miMenu = (CaptureGroupItem)od;
                  }
                  else {
                     // BREAK
                  }
                  
                  break;

               case CaptureItemType.MovePointAbs:
               case CaptureItemType.MovePointRel:
                  break;

               default:
                  break;
               }
            }

            CaptureControlItem ci;

            switch(this.CaptureType)
            {
            // The mouse item wins unless a foreground window item exists and points at a different
            // target. For example, with both present and IsSameTarget false, the window item is
            // chosen.
            case CaptureItemType.MouseClickGroup:

               if(oiWindow == null)
                  ci = clMouse;
               else if(clMouse == null) 
                  ci = oiWindow;
               else if(!oiWindow.IsSameTarget(clMouse))
                  ci = oiWindow;
               else
                  ci = clMouse;
               break;

               
            case CaptureItemType.MouseRightClickGroup: // MouseRightClickGroup
               // With no popup item among the children the group yields null; otherwise the popup
               // group's own PrimaryChild is used, and a null from it also yields null.
               if(miContextMenu == null) {
                  miContextMenu = miMenu;
                  if(miMenu == null) return null;
               }
               ci = (CaptureControlItem)miContextMenu.PrimaryChild;
               if(ci != null) break;
               return null;
               
               
            case CaptureItemType.MouseDragGroup:
               // A drag prefers the last mouse item and falls back to the foreground window item.
               ci = (clMouse != null) ? clMouse : oiWindow;
               break;
               
            case CaptureItemType.MenuActivated:
               if(miContextMenu != null) {
                  // The popup's primary child is used when the popup came after any foreground
                  // change or no mouse item exists; otherwise the last mouse item is the target.
                  if(bWindowIsForeground || clMouse == null) {
                     ci = (CaptureControlItem)miContextMenu.PrimaryChild;
                     if(ci != null) break;
                     return null;
                  }
               }
               ci = clMouse;
               break;

            default:
               return null;
            }

            if(ci == null) return null;

            // A target with no name or a zero role may be replaced by a later state or value
            // change item, which can carry the name.
            if(ci.TargetName == null || ci.AccessibleRole == 0)
            {
               // Look for a change item to specify the click target name
               CaptureControlItem ciChange = FindChangeFor(ci);
               if(ciChange != null) {
                  ci = ciChange;
               }
            }

            return ci;
         }
      }

      public override string Name {
         get
         {
            string name = null;

            TextGenerator tg = TextGenerator.Current;

            // The cast lets a null PrimaryChild pass through; every branch below checks ci for
            // null.
            CaptureControlItem ci = (CaptureControlItem)this.PrimaryChild;

            switch(this.CaptureType)
            {
            case CaptureItemType.MouseClickGroup: // MouseClickGroup
            case CaptureItemType.MouseRightClickGroup: // MouseRightClickGroup

                     // Raw mouse items are phrased through tg.Click with the button id of the
                     // CaptureMouseItem; other items use their own Name.
                     bool bRawMouse = ci != null && ci.IsRawMouse;

               if(ci != null && !bRawMouse)
               {
                  name = ci.Name;
               }
               else
               {
                  // Without a primary child, tg.Click receives null names and button 0.
                  int uButton = 0;
                  if(bRawMouse)
                     uButton = ((CaptureMouseItem)ci).ButtonId;
                  
                  name = tg.Click(ci != null ? ci.TargetName : null, ci != null ? ci.TargetParentName : null, uButton);
                  
               }
               break;

            case CaptureItemType.MouseDragGroup: // MouseDragGroup

                  if(ci != null) {
                     // Only a drag that ends on a MouseUp item gets target-specific wording; any
                     // other primary child gives the generic tg.Drag().
                     if(ci.CaptureType == CaptureItemType.MouseUp) {
                        if(ci.IsComboBoxList && ci.AccessibleRole != (uint)AccessibleRole.Indicator)   
                           // Avoid "click 0 and click it" for combo list (force a click message)
                           name = tg.Choose(ci.TargetName, ci.TargetParentName);
                        else {
                           // Simple drag line or into a control

                           // + previous if need
                           CaptureControlItem ciDown = (CaptureControlItem)ci.FindPrevItem(CaptureItemType.MouseDown);
                           // The MouseDown is searched backwards from the MouseUp item; its target
                           // becomes the drag source when present.
                           string nameFrom = ciDown != null ? ciDown.TargetName : null;

                           string nameTo = ci.TargetName;
                           // Two-target wording is used only when both names exist and differ
                           // (culture-sensitive CompareTo). For example, "A" to "B" calls
                           // Drag("A","B"), while equal or missing names fall back to
                           // Drag(nameTo).
                           if(nameFrom != null && nameTo != null && nameTo.CompareTo(nameFrom) != 0)
                              name = tg.Drag(nameFrom, nameTo);   // "drag off "It" to "7""
                           else
                              name = tg.Drag(nameTo);             // "drag it to 7"
                        }
                     }
                     else {
                        name = tg.Drag();
                     }
                  }
                  else    // Drag without a path !?
                     name = tg.Drag();

                  break;

            case CaptureItemType.MenuActivated: // MenuActivated
               string words;

               if(ci != null) {

                  name = ci.TargetName;
                  words = ci.TargetParentName;

                  // An unnamed or roleless menu target sets NeedClickMenu on the current recorder,
                  // if there is one, and rebuilds the name from the popup chain.
                  if(name == null || name.Length == 0 || ci.AccessibleRole == 0)
                  {

                     Recorder recorder = Recorder.Current;
                     if(recorder != null) 
                        recorder.NeedClickMenu = true;

                     int nPopupDepth = 0;

                     List<AccessibleItem> amPath = 
                        new List<AccessibleItem>();

                     // Each MenuPopupEnd raises nPopupDepth and cancels the next older
                     // MenuPopupStart, so only popups still open at ci are collected. Sequence
                     // Start A, Start B, End B, ci gives: End B to depth 1, Start B skipped back
                     // to 0, Start A collected.
                     for(CaptureItem oPath = ci.PrevItem; oPath != null; oPath = oPath.PrevItemRecursive)
                     {
                        switch(oPath.CaptureType)
                        {
                        case CaptureItemType.MenuPopupStart:
                           if(nPopupDepth > 0) {
                              nPopupDepth--;
                           }
                           else {
                              // Only MenuItem entries of a popup's accessible items are added. An
                              // empty array adds nothing, while a null array adds a single
                              // MenuItem built from the popup's TargetName.
                              AccessibleItem[] ami = ((CaptureControlItem)oPath).AccessibleItems;
                              if(ami != null) {
                                 int nCount = ami.Length;
                                 if(nCount > 0) {
                                    for(int i = 0; i < ami.Length; i++)
                                    {
                                       AccessibleItem item = ami[i];
                                       if(item.Role == AccessibleRole.MenuItem)
                                          amPath.Add(item);
                                    }
                                 }
                              }

                              if(ami == null)
                              {
                                 string nameItem = ((CaptureControlItem)oPath).TargetName;
                                
                                 amPath.Add(new AccessibleItem(AccessibleRole.MenuItem, nameItem));
                              }
                           }
                           break;
         
                        case CaptureItemType.MenuPopupEnd:
                           nPopupDepth = nPopupDepth + 1;

                           break;

                        default:
                                 break;
                        }
                     }

                     // The path is collected innermost first; reversing it puts the outermost menu
                     // first before GetTargetName, which may also rewrite words.
                     amPath.Reverse();

                     name = tg.GetTargetName(amPath, ref words);
                  }

                  // The button comes from the first MouseDown found recursively among the group's
                  // children, and is 0 when there is none.
                  CaptureMouseItem miDown = FindFirstChildItemRecursive(CaptureItemType.MouseDown);
                  int uButton = miDown != null ? miDown.ButtonId : 0;  // ButtonPress::None
                  name = tg.MenuClick(name, words, uButton);
               }
               else {
                  name = tg.MenuClick(null, null, 0);
               }

               break;

            default:
               // Group types other than click, right-click, drag and menu activation have no name.
               return null;
            }

            return name;
         }
      }

      // this->FindChangeFor(CaptureControlItem*)
      private CaptureControlItem FindChangeFor(CaptureControlItem item)
      {
         // The search walks all descendants backwards from the last one and stops at item, so only
         // change items recorded after the target count. A StateChange or ValueChange whose
         // TargetName equals the target's is returned at once. Otherwise each nameless change
         // overwrites ci, leaving the earliest nameless one after the target, or null when there
         // is none.
         string name = item.TargetName;

         CaptureControlItem       ci = null;
         
         for(CaptureItem od = this.LastChildRecursive; od != null; od = od.PrevItemRecursive)
         {
            if(od is CaptureControlItem == false) continue;
            
            if (od == item) 
               break;   // !!!
            CaptureItemType ciType = od.CaptureType;
            if(ciType != CaptureItemType.StateChange && ciType != CaptureItemType.ValueChange) 
               continue;

            string nameChange = ((CaptureControlItem)od).TargetName;
            if (nameChange == null)
            {
               ci = (CaptureControlItem)od;
            }
            else if (name != null && nameChange.CompareTo(name) == 0)
               return (CaptureControlItem)od;
         }

         return ci;
      }
   }
}
