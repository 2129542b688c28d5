using System;

namespace Game.Logic
{
	public class CSSubpackageManager
	{
		public bool IsSubpackage;
		public string subpackVersion;
		public static CSSubpackageManager GetInstance() { throw new NotImplementedException(); }
		public void Init(Action done) { throw new NotImplementedException(); }
		public bool HaveSubpackagePhysicalFile(string physicalPath) { throw new NotImplementedException(); }
		public void AddResToWrite(string physicalPath, byte[] bytes) { throw new NotImplementedException(); }
	}
}
