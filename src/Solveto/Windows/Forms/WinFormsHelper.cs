using System;
using System.Windows.Forms;
using Solveto.Win32;

namespace Solveto.Windows.Forms
{
    public static class WinFormsHelper
    {
        /// <summary>
        /// Keeps the location, size and state of <paramref name="form"/> through a <see cref="FormState"/>:
        /// when the form loads it takes <paramref name="placement"/> (null or empty: the default
        /// position), and when it closes <paramref name="save"/> gets the new placement.
        /// </summary>
        public static void PersistStartupLocation(Form form, WindowPlacement placement, Action<WindowPlacement> save)
        {
            Logging.ValidateArgumentIsNotNull(form, "form");
            Logging.ValidateArgumentIsNotNull(save, "save");

            var state = new PlacementFormState(form, placement, save);
            // before Form.OnClosed, where the settings are saved
            form.FormClosing += (sender, e) =>
            {
                if (!e.Cancel)
                    state.Save();
            };
        }

        private class PlacementFormState : FormState
        {
            private readonly WindowPlacement _Placement;
            private readonly Action<WindowPlacement> _Save;

            public PlacementFormState(Form form, WindowPlacement placement, Action<WindowPlacement> save)
                : base(form)
            {
                _Placement = placement;
                _Save = save;
            }

            protected override string LoadValue()
            {
                var placement = _Placement;
                if (placement == null || placement.IsEmpty)
                    return null;
                return placement.ToString();
            }

            protected override void SaveValue(string value)
            {
                _Save(WindowPlacement.Parse(value));
            }
        }
    }
}
