/*
 * Settings for one HttpRequest download; a tryCount below one still makes one try.
 */
using System;
using UnityEngine;

namespace Game.Logic
{
	public class RequestInfo
	{
		public bool useRandom;
		public string path;
		public string args;
		public Action<WWW, string> succeCallback;
		public Action<string> failCallback;
		public string alertTxt;
		public int tryCount;
	}
}
