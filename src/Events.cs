/*
 * Declares the delegate types that panes, popups and controls use to raise change notifications,
 * spread over three namespaces. MaskChangedEvent carries the ticked mask items and whether they
 * are intersected. MaskModeChangedEvent carries the selected mode index.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PRITAVIO
{
	public delegate void DataLayerChanged(DataLayerItem item);
	public delegate void LinkingChangedEvent(DataLayerItem item);
	public delegate void LayerTypeChangedEvent(DataLayerItem layer);
	public delegate void LayerSelectionEvent();
	public delegate void LayersChangedEvent(VisualPane pane);
	public delegate void ConjuctionChangedEvent();
	public delegate void PopupCancelEvent();
	public delegate void OverlaysChangedEvent();
	public delegate void ColorChangedEvent(string path, Color newColor);
	public delegate void MaskChangedEvent(List<Popups.MaskItem> masks, bool intersect);
	public delegate void MaskModeChangedEvent(int newMaskMode);
}

namespace PRITAVIO.Properties
{
	public delegate void LayerChangedEvent(DataLayerItem layer);
	public delegate void SplitPointChanged(int idx, float newValue);
}

namespace PRITAVIO.Controls
{
	public delegate void ToolClickedEvent(string name);
}
