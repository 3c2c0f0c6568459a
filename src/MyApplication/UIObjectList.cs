/*
 * Acts as a ButtonGroup whose Update override only calls the base Update.
 */
using UnityEngine;

namespace MyApplication
{
	public class UIObjectList : ButtonGroup
	{
		public override void Update()
		{
			base.Update();
		}
	}
}
