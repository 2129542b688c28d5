using System;
using UnityEngine;

namespace Game.Asset
{
	public class ComponentAssembler
	{
		public static void Parse(GameObject go) { throw new NotImplementedException(); }
	}
}
