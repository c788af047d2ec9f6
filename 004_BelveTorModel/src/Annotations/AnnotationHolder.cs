/*
 * Turns the vector annotation entries of a set of data values into UI annotation elements and
 * keeps them in step with the state of the tool that owns them. The constructor keeps the data
 * values that implement iVectorAnnotatable; Update rebuilds the element collection from their
 * current entries, picking an element class by the entry's class name, copying the stored tool
 * name, type, selection, hidden and pass/fail state onto each element, and finishing with z-order,
 * visibility and zoom. The property setters store new state and push it onto existing elements, so
 * state set before Update also reaches the elements it creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using BelveTor.Model.Annotations.UserControls;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Values;

namespace BelveTor.Model.Annotations
{
    public class AnnotationHolder  
    {
        /// <summary>
        /// Filled only in the constructor; nothing else adds to or removes from it.
        /// </summary>
        private List<iVectorAnnotatable> _VectorAnnotatables = new List<iVectorAnnotatable>();
        /// <summary>
        /// Update clears and refills this same instance rather than replacing it, so anything bound
        /// to it stays attached.
        /// </summary>
        private ObservableCollection<AnnotationElement> _VectorAnnotationElements = new ObservableCollection<AnnotationElement>();
       
        private string _ToolName = "";
        private bool _IsToolSelected = false;
        private bool _ToolPassFailState = false;
        private ToolType _ToolType;
        private GlobalVisibilityType _GlobalVisibility;
        private bool _IsHidden = false;
        /// <summary>
        /// Starts at the default zoom entry and is reapplied at the end of each Update, because new
        /// elements are created without it.
        /// </summary>
        private ZoomLevels.Entry _ZoomLevel = ZoomLevels.Entries[ZoomLevels.DefaultIndex];
        /// <summary>
        /// Passed to the measurement elements built in Update.
        /// </summary>
        private readonly Rect _BoundingRectangle;

        /// <summary>
        /// dataValues is enumerated once here; values added to it afterwards are not picked up.
        /// </summary>
        public AnnotationHolder(IEnumerable<DataValue> dataValues, Rect boundingRectangle)
        {
            foreach (DataValue item in dataValues)
            {
                if (item is iVectorAnnotatable)
                {
                    _VectorAnnotatables.Add(item as iVectorAnnotatable);
                }
            }
            _BoundingRectangle = boundingRectangle;
        }

        public void Update()
        {
            // Clearing first keeps repeated calls from piling up duplicate elements.
            _VectorAnnotationElements.Clear();
            foreach (var iVectorAnnotatable in _VectorAnnotatables)
            {
                foreach (var entry in iVectorAnnotatable.VectorAnnotations.Entries)
                {
                    AnnotationElement newAnnotationElement = null; 
                    // Matches the exact runtime class name, so a subclass of a listed entry type,
                    // or any unlisted type, falls to default and gets no element.
                    switch (entry.GetType().Name)
                    {
                        case "AnnotationEntryPolygon":
                            newAnnotationElement = new AnnotationElementPolygon(entry as AnnotationEntryPolygon);
                            break;
                        case "AnnotationEntryPoint":
                            newAnnotationElement = new AnnotationElementPoint(entry as AnnotationEntryPoint);
                            break;
                        case "AnnotationEntryAnchorPoint":
                            newAnnotationElement = new AnnotationElementAnchorPoint(entry as AnnotationEntryAnchorPoint);
                            break;
                        case "AnnotationEntryString":
                            newAnnotationElement = new AnnotationElementString(entry as AnnotationEntryString);
                            break;
                        case "AnnotationEntryTarget":
                            newAnnotationElement = new AnnotationElementTarget(entry as AnnotationEntryTarget);
                            break;
                        // Point-to-point and point-to-line entries share one element class; the
                        // third argument is false here and true for point-to-line.
                        case "AnnotationEntryPointToPoint":
                            newAnnotationElement = new MeasureAnnotationPointToPoint(entry, _BoundingRectangle, false);
                            break;
                        case "AnnotationEntryPointToLine":
                            newAnnotationElement = new MeasureAnnotationPointToPoint(entry, _BoundingRectangle, true);
                            break;
                        case "AnnotationEntryLineToLine":
                            newAnnotationElement = new MeasureAnnotationLineToLine(entry, _BoundingRectangle);
                           break;
                        case "AnnotationEntryLocate":
                            newAnnotationElement = new AnnotationElementLocate(entry as AnnotationEntryLocate);
                            break;
                        case "AnnotationEntryEdge":
                            newAnnotationElement = new AnnotationElementEdge(entry as AnnotationEntryEdge);
                            break;
                        case "AnnotationEntryCircleDetect":
                            newAnnotationElement = new AnnotationElementCircleDetect(entry as AnnotationEntryCircleDetect);
                            break;
                        case "AnnotationEntryObjectWidth":
                            newAnnotationElement = new AnnotationElementObjectWidth(entry as AnnotationEntryObjectWidth);
                            break;
                        case "AnnotationEntryLineDetect":
                            newAnnotationElement = new AnnotationElementLineDetect(entry as AnnotationEntryLineDetect);
                            break;
                        default:
                            break;
                    }

                    if (newAnnotationElement != null)
                    {
                        // The element joins the collection before its properties are set, so
                        // collection observers see it before its tool state and entry data are
                        // applied.
                        _VectorAnnotationElements.Add(newAnnotationElement);

                        newAnnotationElement.ToolName = _ToolName;
                        newAnnotationElement.ToolType = _ToolType;
                        newAnnotationElement.IsToolSelected = _IsToolSelected;
                        newAnnotationElement.IsHidden = _IsHidden;
                        newAnnotationElement.ToolPassFailState = _ToolPassFailState;

                        // Tool state is copied first, so the element's Update(entry) runs with it
                        // in place.
                        newAnnotationElement.Update(entry);

                        if (newAnnotationElement.AnnotationUIElement != null)
                        {
                            // Z-index is picked from the tool's selection state.
                            Panel.SetZIndex(newAnnotationElement.AnnotationUIElement, _IsToolSelected ? ROIConstants.Z_INDEX_VECTOR_ANNOTATION_SELECTED : ROIConstants.Z_INDEX_VECTOR_ANNOTATION_UNSELECTED); 
                        }
                    }                    
                }
            }
            // New elements have no visibility or zoom yet; both are applied to every element here.
            UpdateVisibility();
            ZoomEntry = _ZoomLevel;
        }


        /// <summary>
        /// Looks up the element for a tool and asks it to highlight the given index; when no
        /// element is found nothing happens.
        /// </summary>
        public void HighlightAnnotation(int index, string toolName)
        {
            AnnotationElement annotationElement = GetAnnotationElement(index, toolName);
            if (annotationElement!=null)
            {
                annotationElement.HighlightAnnotation(index);
            }           
        }

          /// <summary>
          /// Filters elements by tool name. With several matches, each is first told to clear its
          /// highlight with -1, then index picks one by position in the filtered array, so it must
          /// be below the match count; index -1 returns null and leaves all cleared. With one match
          /// it is returned whatever index is; with none, null. Example: three elements for tool A
          /// with index 1 clears all three and returns the second.
          /// </summary>
          private AnnotationElement GetAnnotationElement(int index, string toolName)
          {
              AnnotationElement annotationElement = null;

             AnnotationElement[] annotationElements = _VectorAnnotationElements.Where(v => v.ToolName == toolName).ToArray();         

            if (annotationElements.Count() > 1)
            {
                foreach (AnnotationElement element in annotationElements)
                {
                    element.HighlightAnnotation(-1);
                }
                
                if (index !=-1)
                {
                    annotationElement = annotationElements[index];                
                }
            }
            else if (annotationElements.Count() == 1)
            {
                annotationElement = annotationElements[0];
            }

            return annotationElement;
          }

        /// <summary>
        /// Refreshes in place without rebuilding: only when the collection holds exactly one
        /// anchor-point element does it receive an anchor-point entry through its setter, and every
        /// other entry is ignored. With several anchor-point entries, each overwrites the previous
        /// one and the last wins.
        /// </summary>
        public void UpdateSparse()
        {
            foreach (var iVectorAnnotatable in _VectorAnnotatables)
            {
                foreach (var entry in iVectorAnnotatable.VectorAnnotations.Entries)
                {
                    AnnotationElement annotationElement = null;
                    if ((_VectorAnnotationElements.Count == 1) && (_VectorAnnotationElements[0] is AnnotationElementAnchorPoint) && (entry is AnnotationEntryAnchorPoint))
                    {
                        annotationElement = _VectorAnnotationElements[0];

                        ((AnnotationElementAnchorPoint)annotationElement).AnnotationEntryAnchorPoint = entry as AnnotationEntryAnchorPoint;
                    }

                    if ((annotationElement != null) && (annotationElement.AnnotationUIElement != null))
                    {
                        Panel.SetZIndex(annotationElement.AnnotationUIElement, _IsToolSelected ? ROIConstants.Z_INDEX_VECTOR_ANNOTATION_SELECTED : ROIConstants.Z_INDEX_VECTOR_ANNOTATION_UNSELECTED);
                    }
                }
            }

            // Recomputed because an anchor point's inactive flag feeds into its visibility.
            UpdateVisibility();
        }

        /// <summary>
        /// Write-only; each assignment recomputes visibility for all elements.
        /// </summary>
        public GlobalVisibilityType GlobalVisibility
        {
            set
            {
                _GlobalVisibility = value;

                UpdateVisibility();
            }
        }

        /// <summary>
        /// An element collapses when global visibility is NONE. Anchor points also collapse when
        /// the tool is not selected or their entry is inactive, and ignore SELECTED_TOOL and
        /// IsHidden. Other elements collapse under SELECTED_TOOL while the tool is unselected, and,
        /// except measurement annotations, when IsHidden is set. Collapsed elements take no layout
        /// space in WPF.
        /// </summary>
        private void UpdateVisibility()
        {
            foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
            {
                bool isHidden = _GlobalVisibility == GlobalVisibilityType.NONE;

                if (annotationElement is AnnotationElementAnchorPoint)
                {
                     isHidden |= ((_IsToolSelected == false) || ((AnnotationElementAnchorPoint)annotationElement).AnnotationEntryAnchorPoint.IsInactive);
                
                }
                else
                {
                    isHidden |= ((_GlobalVisibility == GlobalVisibilityType.SELECTED_TOOL) && (_IsToolSelected == false));
                    if (!(annotationElement is MeasureAnnotation))
                    {
                        isHidden |= _IsHidden;
                    }
                }

                annotationElement.Visibility = isHidden ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Pushes only on a change; visibility is not touched.
        /// </summary>
        public bool ToolPassFailState
        {
            set
            {
                if (_ToolPassFailState != value)
                {
                    _ToolPassFailState = value;
                    foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
                    {
                       annotationElement.ToolPassFailState = _ToolPassFailState;
                    }
                }
            }
        }

        /// <summary>
        /// On a change, pushes the flag onto each element and recomputes visibility.
        /// </summary>
        public bool IsHidden
        {
            set
            {
                if (_IsHidden != value)
                {
                    _IsHidden = value;
                    foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
                    {
                        annotationElement.IsHidden = _IsHidden;
                    }
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// On a change, updates each element's selection and z-index and recomputes visibility,
        /// which anchor points and SELECTED_TOOL depend on.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                if (_IsToolSelected != value)
                {
                    _IsToolSelected = value;
                    foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
                    {
                        annotationElement.IsToolSelected = value;

                        if (annotationElement.AnnotationUIElement != null)
                        {
                            Panel.SetZIndex(annotationElement.AnnotationUIElement, _IsToolSelected ? ROIConstants.Z_INDEX_VECTOR_ANNOTATION_SELECTED : ROIConstants.Z_INDEX_VECTOR_ANNOTATION_UNSELECTED);
                        }
                    }
                    UpdateVisibility();
                }
            }
        }

        /// <summary>
        /// GetAnnotationElement filters on each element's tool name, so a rename must reach them to
        /// keep highlight lookups working.
        /// </summary>
        public string ToolName
        {
            get { return _ToolName; }
            set
            {
                if (_ToolName != value)
                {
                    _ToolName = value;
                    foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
                    {
                        annotationElement.ToolName = value;
                    } 
                }
            }
        }

        /// <summary>
        /// Pushed on every assignment, even when unchanged.
        /// </summary>
        public ToolType ToolType
        {
            set
            {
                _ToolType = value;
                foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
                {
                    annotationElement.ToolType = value;
                }
            }
        }        

        /// <summary>
        /// Stored so Update can reapply it to rebuilt elements.
        /// </summary>
        public virtual ZoomLevels.Entry ZoomEntry
        {
            set
            {
                _ZoomLevel = value;
                foreach (AnnotationElement annotationElement in _VectorAnnotationElements)
                {
                    annotationElement.ZoomEntry = _ZoomLevel;
                }
            }
        }
       
        public ObservableCollection<AnnotationElement> VectorAnnotationElements
        {
            get 
            { 
                return _VectorAnnotationElements; 
            }
        }
    }
}
