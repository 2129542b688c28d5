using System;

namespace Game.Logic
{
	/// <summary>
	/// One start-up step. Deal starts it; the actions added with AddEndEvent run when it ends, so
	/// the steps chain into each other.
	/// </summary>
	public interface IProcessor
	{
		void Deal();

		void AddEndEvent(Action action);
	}
}
