/*
 * A nag list row holding the purchase buttons, including the sale variant.
 */
using Evrerel.Interface;

public class NagListItemWithButtons : NagListItem
{
	public PremiumButton Button1;
	public PremiumButton Button2;
	
	public PremiumButtonUnlimSale Button2Sale;
}
