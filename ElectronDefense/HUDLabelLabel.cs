/*
 * Pairs two HUD labels and can set the first label's text and the second label's text when it is
 * built.
 */
namespace TD
{
	public class HUDLabelLabel : HUDPair<HUDLabel, HUDLabel>
	{
		public HUDLabelLabel()
		{
		}

		public HUDLabelLabel(string label)
		{
			Label.Value = label;
		}

		public HUDLabelLabel(string label, string value)
		{
			Label.Value = label;
			Value.Value = value;
		}
	}
}
