/*
 * Binds enum values to WinForms controls, either a ComboBox whose items carry a display text and
 * an enum value, or a group of sibling radio buttons whose Tag holds the value. On a ComboBox,
 * Select rewrites each item into a private text/value pair, so GetSelectedValue only recognises
 * items that Select has already converted. Radio buttons follow the same pattern: Select converts
 * every sibling's Tag to the enum type in place, and GetSelectedValue then casts the checked
 * sibling's Tag. The getters therefore expect Select to have been called first with the same type
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace Solveto
{
    public class EnumHelper
    {
        #region ConvertToEnum

        /// <summary>
        /// Returns the value unchanged when it already has type T. A string is passed to
        /// Enum.Parse, which throws on an unknown name. Any other type is logged and raises
        /// ArgumentException; a null value is caught by the argument check first.
        /// </summary>
        private static T ConvertToEnum<T>( object value )
        {
            System.Logging.ValidateArgumentIsNotNull( value, "value" );

            if ( value is T )
            {
                return (T)value;
            }
            else if ( value is string )
            {
                return (T)Enum.Parse( typeof( T ), value as string );
            }
            else
            {
                string message = string.Format( "\"{1}\" is not part of enum {0}", typeof( T ), value );
                System.Logging.Fail( message );
                throw new ArgumentException( message );
            }
        }

        #endregion

        #region Combobox

        #region structure

        /// <summary>
        /// Helper structure for associating localized text with an enumerated state,
        /// so users don't see ugly enumerated state names.
        /// </summary>
        private struct TextAndValuePair<T>
        {

            static readonly char[] Separators = new char[] { '\t' };

            public string Text;

            /// <summary>Value is general purpose: enum or text - assign in ctor to simplify process.</summary>
            public T Value;

            public TextAndValuePair( string value )
            {
                System.Logging.ValidateArgumentIsNotNullNorEmpty( value, "value" );

                // The text is split at the first tab only. For example, "Bright red\tRed" gives
                // Text "Bright red" and Value Red, while a plain "Red" becomes both the text and
                // the enum name.
                string[] split = value.Split( Separators, 2 );
                switch ( split.Length )
                {
                    case 1:
                        Text = split[ 0 ];
                        // deduce value by parsing item as enum value name
                        Value = (T)Enum.Parse( typeof( T ), Text );
                        break;

                    case 2:
                        Text = split[ 0 ];
                        // either explicit value or symbol name of enumerated state
                        Value = (T)Enum.Parse( typeof( T ), split[ 1 ] );
                        break;

                    default:
                        System.Logging.Fail( "Length={0}", split.Length );
                        goto case 2;
                }
            }

            /// <summary>return Text value to display in UI e.g. Combobox, ListBox</summary>
            public override string ToString()
            {
               return Text;
            }
        }

        #endregion

        /// <summary>
        /// Select item using SelectedValue
        /// </summary>
        public static void Select<T>( ComboBox control, T selectedValue )
        {
            System.Logging.ValidateArgumentIsNotNull( control, "control" );

            IList items = control.Items;

            System.Logging.Assert( items != null, "Items" );

            bool found = false;

            // There is no break, so every item is converted to a pair on this pass. If several
            // items hold the selected value, the last one remains selected.
            for ( int i = 0; i < items.Count; i++ )
            {
                object item = items[ i ];

                TextAndValuePair<T> pair;

                if ( item is TextAndValuePair<T> )
                {
                    pair = (TextAndValuePair<T>)item;
                }
                else
                {
                    // The new pair is parsed from the item's display string and then written back
                    // into Items. Later calls then skip parsing, and GetSelectedValue can read the
                    // value.
                    pair = new TextAndValuePair<T>( item.ToString() );

                    // upgrade item

                    items[ i ] = pair;
                }

                T actualValue = pair.Value;

                if ( actualValue.Equals( selectedValue ) )
                {
                    control.SelectedIndex = i;
                    found = true;
                }
            }

            // compatibility fallback - item not in list

            if ( !found )
            {
                // When no item matches, a pair is built directly from the value without parsing,
                // so its text is the enum's ToString. It is appended and selected; Count - 1 after
                // Add is its index.
                System.Logging.Fail( "SelectedValue {0} does not exist in the list", selectedValue );

                TextAndValuePair<T> pair;
                pair.Text = selectedValue.ToString();
                pair.Value = selectedValue;

                items.Add( pair );

                control.SelectedIndex = items.Count - 1;
            }
        }

        public static T GetSelectedValue<T>( ComboBox control )
        {
            System.Logging.ValidateArgumentIsNotNull( control, "control" );

            object selectedItem = control.SelectedItem;

            // This returns default(T) rather than throwing when nothing is selected or the item
            // has not been converted by Select.
            if ( selectedItem is TextAndValuePair<T> )
            {
                return ((TextAndValuePair<T>)selectedItem).Value;
            }
            else
            {
                System.Logging.Fail( "SelectedValue={0} ({1})", selectedItem, selectedItem != null ? selectedItem.GetType().FullName : "Null" );
                return default( T );
            }
        }

        #endregion

        #region Radio Buttons

        public static void Select<T>( RadioButton control, T selectedValue )
        {
            System.Logging.ValidateArgumentIsNotNull( control, "control" );

            Control parent = control.Parent;

            System.Logging.ValidateArgumentIsNotNull( parent, "parent" );

            foreach ( Control child in parent.Controls )
            {
                RadioButton radio = child as RadioButton;
                if ( radio != null )
                {
                    // cash results: e.g. Empty->Enum, Int32 or StringExpression (resource string)

                    T actualValue = ConvertToEnum<T>( radio.Tag );
                    // The Tag is replaced with the converted enum value. This lets
                    // GetSelectedValue cast it directly, and a repeat call finds it already of
                    // type T.
                    radio.Tag = actualValue;

                    // check if this is replicated state

                    if ( actualValue.Equals( selectedValue ) )
                    {
                        radio.Checked = true;
                    }
                }
            }
        }

        public static T GetSelectedValue<T>( RadioButton control )
        {
            System.Logging.ValidateArgumentIsNotNull( control, "control" );

            Control parent = control.Parent;

            System.Logging.ValidateArgumentIsNotNull( parent, "parent" );

            foreach ( Control child in parent.Controls )
            {
                RadioButton radio = child as RadioButton;
                // Only siblings under the same parent are searched, and the first checked one
                // wins. Its Tag must already hold a T, normally stored by Select.
                if ( radio != null && radio.Checked )
                {
                    System.Logging.Assert( radio.Tag is T, "Tag={0}", radio.Tag );

                    return (T)radio.Tag;
                }
            }
            // The method throws rather than returning a default when no sibling is checked.
            throw new Exception( "No radio buttons are selected" );
        }

        #endregion

    }
}
