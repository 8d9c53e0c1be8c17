/*
 * A nag list row exposing the icon, title, checkmark and border sprites that NagList sets.
 */
using Evrerel.Interface;

public class NagListItemWithCheckmarks : NagListItem
{
	public Sprite Icon;
	
	public SpriteText Title;
	
	public Sprite CheckMark1;
	public Sprite CheckMark2;
	
	public Sprite VBorder1;
	public Sprite VBorder2;
}
