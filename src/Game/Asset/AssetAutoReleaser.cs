using System;
using UnityEngine;

namespace Game.Asset
{
	public class AssetAutoReleaser : MonoBehaviour
	{
		public void Add(string path) { throw new NotImplementedException(); }
	}
}
