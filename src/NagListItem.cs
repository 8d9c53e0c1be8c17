/*
 * Lays out three side-by-side parts: the second and third are 112 wide and the first takes the
 * rest. A 500-wide item puts a 276-wide Part1 at 0, Part2 at 276 and Part3 at 388.
 */
using UnityEngine;
using Evrerel.Interface;

public class NagListItem : Control {
	
	public Control Part1;
	public Control Part2;
	public Control Part3;
	
	public NagListItem()
	{
	}
	
	public override void OnLayout()
	{
		Part2.DesignSize.x = 112;
		Part3.DesignSize.x = 112;
		Part1.DesignSize.x = this.get_size(true).x - Part2.DesignSize.x - Part3.DesignSize.x;
		
		Part2.BorderMin.x = Part1.DesignSize.x;
		Part3.BorderMin.x = Part1.DesignSize.x + Part2.DesignSize.x;
	}
}
