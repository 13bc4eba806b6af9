/*
 * Keeps a RAL code, the catalog entry chosen for it and a construction RGB colour in step, so that
 * changing any one of them updates the others without looping back. Picking a catalog item writes
 * its code and colour. Typing a code selects the matching catalog item, or no item, and takes the
 * catalog colour when the lookup has one. Loading and resetting write all three directly. A shared
 * suppression flag makes the RalCode setter ignore writes while these updates raise their own
 * change notifications.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Core;
using Lormetra.Segments.Domain.ValueObjects;
using Model;

namespace Lormetra.Segments.UI.ViewModels
{
    /// <summary>
    /// RAL selection panel state.
    /// Tracks the normalized RAL code and the construction RGB.
    /// Only catalog entries are offered for selection.
    /// </summary>
    public sealed class RalSelectionViewModel : ObservableObject
    {
        private string _ralCode;
        private RalCatalogItem _selectedRal;
        private int _constructionR;
        private int _constructionG;
        private int _constructionB;
        /// <summary>
        /// Set only inside try/finally blocks, so a bound RalCode write triggered by our own
        /// notification is dropped instead of re-entering SyncFromCode.
        /// </summary>
        private bool _suppressRalSync;

        public RalSelectionViewModel()
        {
            // Fields are set directly here, so no change notifications are raised during
            // construction.
            _ralCode = "7024";
            _constructionR = SegmentProfile.GetDefaultColor().R;
            _constructionG = SegmentProfile.GetDefaultColor().G;
            _constructionB = SegmentProfile.GetDefaultColor().B;
            RalOptions = new ObservableCollection<RalCatalogItem>();
            foreach (RalCatalogItem item in RalColorLookup.GetAll())
            {
                RalOptions.Add(item);
            }

            // Null when "7024" is not in the lookup's catalog.
            _selectedRal = FindCatalogItem(_ralCode);
        }

        public ObservableCollection<RalCatalogItem> RalOptions { get; }

        public RalCatalogItem SelectedRal
        {
            get { return _selectedRal; }
            set
            {
                // Clearing the selection leaves the code and the colour unchanged.
                if (value == null)
                {
                    if (_selectedRal != null)
                    {
                        _selectedRal = null;
                        OnPropertyChanged(nameof(SelectedRal));
                    }

                    return;
                }

                SelectCatalogItem(value);
            }
        }

        public void SelectCatalogItem(RalCatalogItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Reference comparison: an equal but distinct item instance still replaces the
            // selection and raises the change notification.
            if (!ReferenceEquals(_selectedRal, item))
            {
                _selectedRal = item;
                OnPropertyChanged(nameof(SelectedRal));
            }

            // ApplyRalCode raises a RalCode change notification. The flag stops any write-back
            // through the setter from selecting the item again or overwriting the catalog colour.
            _suppressRalSync = true;
            try
            {
                ApplyCatalogSelection(item);
            }
            finally
            {
                _suppressRalSync = false;
            }
        }

        public string RalCode
        {
            get { return _ralCode; }
            set
            {
                if (_suppressRalSync)
                {
                    return;
                }

                string normalized = RalColorLookup.NormalizeCode(value);
                // SetProperty returns false when the normalized code equals the stored one, so
                // retyping the same code does not reselect an item or reset the colour.
                if (!SetProperty(ref _ralCode, normalized))
                {
                    return;
                }

                SyncFromCode(normalized);
            }
        }

        public int ConstructionR
        {
            get { return _constructionR; }
            // Clamped so the byte casts in GetConstructionColor cannot wrap, e.g. 300 becomes 255
            // and -5 becomes 0.
            set { SetProperty(ref _constructionR, ClampByte(value)); }
        }

        public int ConstructionG
        {
            get { return _constructionG; }
            set { SetProperty(ref _constructionG, ClampByte(value)); }
        }

        public int ConstructionB
        {
            get { return _constructionB; }
            set { SetProperty(ref _constructionB, ClampByte(value)); }
        }

        public SegmentColor GetConstructionColor()
        {
            return new SegmentColor((byte)ConstructionR, (byte)ConstructionG, (byte)ConstructionB);
        }

        public void ResetDefaults()
        {
            _suppressRalSync = true;
            try
            {
                ApplyRalCode("7024");
                SetConstructionColor(SegmentProfile.GetDefaultColor());
                // Selection is resolved last, after the code and colour are written, and may be
                // null.
                SetSelectedRal(FindCatalogItem("7024"));
            }
            finally
            {
                _suppressRalSync = false;
            }
        }

        public void LoadFrom(SegmentProfile definition)
        {
            LoadFromPaint(definition.RalCode(), definition.PaintColor());
        }

        public void LoadFromPaint(string ralCode, SegmentColor constructionColor)
        {
            _suppressRalSync = true;
            try
            {
                // The code is normalized by SegmentProfile here and then again by RalColorLookup
                // inside ApplyRalCode.
                ApplyRalCode(SegmentProfile.NormalizeRalCode(ralCode));
                // The stored paint colour is kept even if it differs from the catalog colour for
                // that code.
                SetConstructionColor(constructionColor);
                SetSelectedRal(FindCatalogItem(_ralCode));
            }
            finally
            {
                _suppressRalSync = false;
            }
        }

        private void SyncFromCode(string normalizedCode)
        {
            _suppressRalSync = true;
            try
            {
                SetSelectedRal(FindCatalogItem(normalizedCode));
                SegmentColor color;
                // When the code has no RGB in the lookup, the current construction colour stays as
                // it was.
                if (RalColorLookup.TryGetRgb(normalizedCode, out color))
                {
                    SetConstructionColor(color);
                }
            }
            finally
            {
                _suppressRalSync = false;
            }
        }

        private void ApplyCatalogSelection(RalCatalogItem item)
        {
            ApplyRalCode(item.Code);
            SetConstructionColor(item.Color);
        }

        private void ApplyRalCode(string ralCode)
        {
            // Bypasses SetProperty, so the notification is raised even when the code is unchanged,
            // and SyncFromCode does not run.
            _ralCode = RalColorLookup.NormalizeCode(ralCode);
            OnPropertyChanged(nameof(RalCode));
        }

        /// <summary>
        /// Unlike SelectCatalogItem, this accepts null and changes only the selection, not the code
        /// or the colour.
        /// </summary>
        private void SetSelectedRal(RalCatalogItem item)
        {
            if (ReferenceEquals(_selectedRal, item))
            {
                return;
            }

            _selectedRal = item;
            OnPropertyChanged(nameof(SelectedRal));
        }

        private void SetConstructionColor(SegmentColor color)
        {
            // Goes through the public setters, so each channel is clamped and raises its own
            // notification.
            ConstructionR = color.R;
            ConstructionG = color.G;
            ConstructionB = color.B;
        }

        private static RalCatalogItem FindCatalogItem(string code)
        {
            RalCatalogItem item;
            return RalColorLookup.TryGetCatalogItem(code, out item) ? item : null;
        }

        private static int ClampByte(int value)
        {
            return Math.Max(0, Math.Min(255, value));
        }
    }
}
