/*
 * Shows a target entry through a TargetAnnotationUserControl built once in the constructor;
 * Regenerate only exposes that control, and setting ZoomEntry passes the zoom level on to it.
 */
using System.Windows;
using System.Windows.Controls;

using BelveTor.Model.Annotations.UserControls;
using static BelveTor.Model.Common.ZoomLevels;

namespace BelveTor.Model.Annotations
{
	public class AnnotationElementTarget : AnnotationElement
	{
		private readonly AnnotationEntryTarget _AnnotationEntryTarget;
		protected TargetAnnotationUserControl _Moniker;


		#region Constructor
		public AnnotationElementTarget(AnnotationEntryTarget annotationEntryTarget) : base(annotationEntryTarget)
		{
			_AnnotationEntryTarget = annotationEntryTarget;
			_Moniker = new TargetAnnotationUserControl(_AnnotationEntryTarget);

			// Each chained line shrinks one child by 8 and copies that child's new size to the
			// control, so the second line decides the result: a label at 20 and a text block at 18
			// leave the control at 10.
			_Moniker.FontSize = _Moniker._DataIndexLabel.FontSize = _Moniker._DataIndexLabel.FontSize - 8.0;
			_Moniker.FontSize = _Moniker._DataStringTextBlock.FontSize = _Moniker._DataStringTextBlock.FontSize - 8.0;
			
			Regenerate();
		}
		#endregion

		#region Methods
		protected override void Regenerate()
		{
			AnnotationUIElement = _Moniker;
		}

		public override Entry ZoomEntry
		{
			set
			{
				_Moniker.ZoomLevel = value;
			}
		}
		#endregion
	}
}
