/*
 * Holds the shared brushes, stroke sizes and base state for annotation graphics drawn over a
 * tool's image. Subclasses build the actual UIElement and override the empty hooks. The Visibility
 * setter pushes its value into that element, while the selection, pass/fail, hidden and name
 * setters call the hooks only when the stored value changes. ShapeStateToBrush turns a numeric
 * shape state from VectorAnnotationList into one of the static brushes. ShapeStateBrush applies
 * that mapping to the entry held by the element, which is given at construction or through Update.
 */
using System.Windows;
using System.Windows.Media;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;

namespace BelveTor.Model.Annotations
{
    /// <summary>
    /// Class representing the tool annotation geometry graphics.
    /// </summary>
    public abstract class AnnotationElement
    {
        #region Constants

        // Tool Annotation Geometry Brushes and Colors
        public static Brush SHAPE_STATE_BRUSH_UNDEFINED = Brushes.Aqua;
        /// <summary>
        /// These brushes are public static and not readonly, so assigning a new brush to one
        /// changes it for every element that reads it afterwards.
        /// </summary>
        public static Brush SHAPE_STATE_BRUSH_PASS = Brushes.Lime;
        public static Brush SHAPE_STATE_BRUSH_FAIL = Brushes.Red;
        /// <summary>
        /// Several states share a colour: WEAK and BEADREJECTED are yellow, FAIL and BEADNARROW are
        /// red, and BEADWIDE, TEACH and POINT are blue, so a colour alone does not identify a
        /// state.
        /// </summary>
        public static Brush SHAPE_STATE_BRUSH_WEAK = Brushes.Yellow;
        public static Brush SHAPE_STATE_BRUSH_STRONG = Brushes.LightGreen;
        public static Brush SHAPE_STATE_BRUSH_DARK = Brushes.DarkGray;
        public static Brush SHAPE_STATE_BRUSH_BRIGHT = Brushes.LightGray;
        public static Brush SHAPE_STATE_BRUSH_BOUNDARY = Brushes.DarkBlue;
        public static Brush SHAPE_STATE_BRUSH_POINT = Brushes.Blue;
        public static Brush SHAPE_STATE_BRUSH_BEADBGBRIGHT = Brushes.White;
        public static Brush SHAPE_STATE_BRUSH_BEADBGDARK = Brushes.Black;
        public static Brush SHAPE_STATE_BRUSH_BEADIGNORED = Brushes.Gray;
        public static Brush SHAPE_STATE_BRUSH_BEADREJECTED = Brushes.Yellow;
        public static Brush SHAPE_STATE_BRUSH_BEADNARROW = Brushes.Red;
        public static Brush SHAPE_STATE_BRUSH_BEADGOOD = Brushes.Green;
        public static Brush SHAPE_STATE_BRUSH_BEADWIDE = Brushes.Blue;
        public static Brush SHAPE_STATE_BRUSH_TEACH = Brushes.Blue;
        /// <summary>
        /// RGB 255,255,0 is the same colour as Brushes.Yellow; this brush is created here and
        /// frozen by the static constructor.
        /// </summary>
        public static Brush SHAPE_STATE_BRUSH_MATCH = new SolidColorBrush(Color.FromRgb(255, 255, 0) /* Solar Bright */);
        public static Brush SHAPE_STATE_BRUSH_SELECTED = new SolidColorBrush(Color.FromRgb(254, 193, 67) /* Solar Bright Orange Yellow */);
        public static Brush SHAPE_STATE_BRUSH_TEXT = Brushes.Black;

        // Transparent shades of pass and fail colors used only for Pass/Fail shapes that do not have a fill color set yet. But they should have.
        public static Brush SHAPE_STATE_BRUSH_PASS_LESS_OPACITY = new SolidColorBrush(Color.FromArgb(160, 0, 255, 0)); /* Transparent Light Green */
        /// <summary>
        /// Alpha 160 of 255 makes these about 63% opaque over pure green and pure red.
        /// </summary>
        public static Brush SHAPE_STATE_BRUSH_FAIL_LESS_OPACITY = new SolidColorBrush(Color.FromArgb(160, 255, 0, 0)); /* Transparent Red */

        // Uniform stroke thickness to be used across all annotation elements 
        public static double VECTOR_TYPE_THICKNESS = 3 * ZoomLevels.ImagerResolutionScaleFactor;

        /// <summary>
        /// Computed once when the type initializes, so a later change of
        /// ImagerResolutionScaleFactor does not reach it; with a factor of 1.5 this is 3.0 and
        /// VECTOR_TYPE_THICKNESS is 4.5.
        /// </summary>
        public static double VECTOR_EXTENTION_TYPE_THICKNESS = 2 * ZoomLevels.ImagerResolutionScaleFactor;

        // Radius of the arc of annotation angle extention lines 
        public static double VECTOR_EXTENTION_ARC_RADIUS = 30 * ZoomLevels.ImagerResolutionScaleFactor;

        // Opacity of point annotation element
        public static double POINT_TYPE_OPACITY = 0.7;
        #endregion
        #region Constructors

        /// <summary>
        /// Static field initializers run before this body, so both brushes already exist here; a
        /// frozen brush is read-only and can be used from any thread, and modifying it throws
        /// InvalidOperationException.
        /// </summary>
        static AnnotationElement()
        {
            SHAPE_STATE_BRUSH_MATCH.Freeze();
            SHAPE_STATE_BRUSH_SELECTED.Freeze();
        }

        #endregion

        #region Virtual Methods

        // To update annotation element data
        public virtual void Update(AnnotationEntry vectorAnnotationEntry)
        {
            // The base only swaps the entry and calls neither Regenerate nor any hook, so
            // ShapeStateBrush reflects the new entry at once while the drawn geometry does not
            // change here.
            this._VectorAnnotationEntry = vectorAnnotationEntry;
        }

        /// <summary>
        /// Each subclass must supply this; nothing in this class calls it.
        /// </summary>
        protected abstract void Regenerate();
        #endregion
        #region initialized static and instance members
        protected string _ToolName = "";
   
        /// <summary>
        /// The zoom entry is picked by the default index when each instance is constructed.
        /// </summary>
        protected ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];
       
        protected AnnotationElement(AnnotationEntry vectorAnnotationEntry)
        {
            this._VectorAnnotationEntry = vectorAnnotationEntry;
        }
        #endregion
        #region Member variables
        /// <summary>
        /// ShapeStateBrush dereferences this, so it must be set before that property is read.
        /// </summary>
        private AnnotationEntry _VectorAnnotationEntry;
        /// <summary>
        /// Set by subclasses; while it is null, Visibility changes are only stored.
        /// </summary>
        protected UIElement _AnnotationUIElement;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, so setting Visible on a new element
        /// counts as no change and is not pushed to the UI element.
        /// </summary>
        private Visibility _Visibility;
        /// <summary>
        /// Nullable so that the first assignment, even false, counts as a change: null != false is
        /// true, so the hooks run once on first set.
        /// </summary>
        private bool? _IsToolSelected = null;
        private bool? _ToolPassFailState = null;
        protected bool _IsBold = false;
        protected ToolType _ToolType = ToolType.UNSPECIFIED_TOOL;
        private bool? _IsHidden = null;
        #endregion
        #region Properties
        // To access annotation entry
        protected AnnotationEntry VectorAnnotationEntry
        {
            get { return this._VectorAnnotationEntry; }
            set { this._VectorAnnotationEntry = value; }
        }

        // to set visibility
        public Visibility Visibility
        {
            get { return this._Visibility; }
            set
            {
                // A UI element assigned after the last Visibility change is not synced by this
                // setter.
                if (this._Visibility != value)
                {
                    this._Visibility = value;

                    // Also need to set the UIElement Visibility properties which actually hides it.
                    if (this._AnnotationUIElement != null)
                        this._AnnotationUIElement.Visibility = this._Visibility;
                }
            }
        }

        public bool IsToolSelected
        {
            // A never-set value (null) reads as false.
            get { return (this._IsToolSelected == true); }
            set
            {
                // Example: on a new element, IsToolSelected = false compares null with false, so
                // both hooks run; a second false finds no change and calls nothing.
                if (this._IsToolSelected != value)
                {
                    this._IsToolSelected = value;
                    // Selection state is updated before colours, so the colour hook sees the new
                    // selection layout.
                    this.UpdateSelectionState();
                    this.UpdatePresentationColors();
                }
            }
        }

        public bool ToolPassFailState
        {
            get { return (this._ToolPassFailState == true); }
            set
            {
                if (this._ToolPassFailState != value)
                {
                    // Pass/fail changes refresh only colours, not the selection state.
                    this._ToolPassFailState = value;
                    this.UpdatePresentationColors();
                }
            }
        }

        public bool IsHidden
        {
            get { return (this._IsHidden == true); }
            set
            {
                if (this._IsHidden != value)
                {
                    this._IsHidden = value;
                    // Hiding goes through the selection hook only; colours are not refreshed.
                    this.UpdateSelectionState();
                }
            }
        }

        public string ToolName
        {
            get { return this._ToolName; }
            set
            {
                if (this._ToolName != value)
                {
                    this._ToolName = value;
                    // The name hook runs before the colour hook; string inequality here is by
                    // value, and null counts as different from "".
                    this.UpdateName();
                    this.UpdatePresentationColors();
                }
            }
        }

        public ToolType ToolType
        {
            get { return this._ToolType; }
            // Setting the tool type calls no hook, so nothing is redrawn.
            set { this._ToolType = value; }
        }

        /// <summary>
        /// Write-only; the base ignores the value, and only an override acts on it.
        /// </summary>
        public virtual ZoomLevels.Entry ZoomEntry
        {
            set {}
        }
        #endregion
        #region Protected functions
        /// <summary>
        /// The three hooks are empty here, so the property setters above have no visible effect
        /// unless a subclass overrides them.
        /// </summary>
        protected virtual void UpdateSelectionState() {}

        protected virtual void UpdatePresentationColors() {}

        protected virtual void UpdateName() {}
        #endregion

        // Annotation element common visual properties

        #region Properties
        /// <summary>
        ///  Used to access visual ui element of annotation
        /// </summary>
        public UIElement AnnotationUIElement
        {
            get { return this._AnnotationUIElement; }
            // Only subclasses assign the element; this is the same field the Visibility setter
            // writes to.
            protected set { this._AnnotationUIElement = value; }
        }
        #endregion
        #region Static Methods

        //<Summary>Maps the Tool shape state to brush</Summary>
        public static Brush ShapeStateToBrush(ushort ShapeState)
        {
            Brush dispBrush;

            // The cases are the decimal state codes from VectorAnnotationList;
            // SHAPE_STATE_BRUSH_TEACH, POINT, SELECTED, TEXT and the reduced-opacity brushes are
            // not returned here.
            switch (ShapeState)
            {
                case VectorAnnotationList.SHAPE_STATE_UNDEFINED:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_UNDEFINED;
                    break;
                case VectorAnnotationList.SHAPE_STATE_PASS:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_PASS;
                    break;
                case VectorAnnotationList.SHAPE_STATE_FAIL:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_FAIL;
                    break;
                case VectorAnnotationList.SHAPE_STATE_WEAK:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_WEAK;
                    break;
                case VectorAnnotationList.SHAPE_STATE_STRONG:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_STRONG;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BRIGHT:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BRIGHT;
                    break;
                case VectorAnnotationList.SHAPE_STATE_DARK:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_DARK;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BOUNDARY:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BOUNDARY;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADBGBRIGHT:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADBGBRIGHT;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADBGDARK:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADBGDARK;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADIGNORED:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADIGNORED;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADREJECTED:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADREJECTED;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADNARROW:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADNARROW;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADGOOD:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADGOOD;
                    break;
                case VectorAnnotationList.SHAPE_STATE_BEADWIDE:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_BEADWIDE;
                    break;
                case VectorAnnotationList.SHATE_STATE_BRUSH_MATCH:
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_MATCH;
                    break;
                default:
                    // Any code not listed, for example 3 or 99, shows as the aqua undefined brush.
                    dispBrush = AnnotationElement.SHAPE_STATE_BRUSH_UNDEFINED;
                    break;
            }
            return (dispBrush);
        }

        #endregion
        #region Properties
        public Brush ShapeStateBrush
        {
            get
            {
                // Recomputed on each read from the entry's current ShapeState; a null entry throws
                // NullReferenceException.
                return AnnotationElement.ShapeStateToBrush(this._VectorAnnotationEntry.ShapeState);
            }
        }
        #endregion
        #region Virtual Methods
        /// <summary>
        /// Highlights specified annotation
        /// </summary>
        public virtual void HighlightAnnotation(int index)
        {
        }
        #endregion
    }
}
