/*
 * Wraps an action as a processor whose Deal runs it and then any end actions added, skipping
 * either one when it is null.
 */
using System;

namespace Game.Logic
{
public class ActionProcessor : IProcessor
{
    Action doAction;
    Action endAction;

    public ActionProcessor(Action action)
    {
        doAction += action;
    }

    public void AddEndEvent(Action action)
    {
        endAction += action;
    }

    public void Deal()
    {
        if (doAction != null) doAction();
        if (endAction != null) endAction();
    }
}
}
