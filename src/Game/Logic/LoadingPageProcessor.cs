/*
 * Creates the loading page, stores it on the shared GameContext and, once the page reports
 * InitCompleted, runs every action registered through AddEndEvent.
 */
using System;
using UnityEngine;

namespace Game.Logic
{
    public class LoadingPageProcessor: IProcessor
    {
        private GameContext ctx;
        Action action;
        public LoadingPageProcessor(GameContext ctx)
        {
            this.ctx = ctx;
        }

        public void Deal()
        {
            ctx.LoadingPage = new CSLoadingPage();
            ctx.LoadingPage.InitCompleted += Fire;
            ctx.LoadingPage.LoadPage();
        }

        public void AddEndEvent(Action action)
        {
            // Actions combine into one multicast delegate, and Fire reads it only when the page
            // finishes, so actions added after Deal still run.
            this.action += action;
        }

        private void Fire()
        {
            if (action != null)
            {
                action();
            }
        }
    }
}
