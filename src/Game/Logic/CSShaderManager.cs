using UnityEngine;

namespace Game.Logic
{
	public class CSShaderManager
	{
		private static CSShaderManager instance = null;

		public static CSShaderManager GetInstance()
		{
			if (instance == null)
			{
				instance = new CSShaderManager();
			}
			return instance;
		}

		/// <summary>
		/// Readies the shaders before the first page is drawn.
		/// </summary>
		public void TempInitShader()
		{
			Shader.WarmupAllShaders();
		}
	}
}
