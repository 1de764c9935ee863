// Stand-in for the DiggerUnearthed mod: the Miner's main state and its Gold Rush passive.
using RoR2;
using System;

namespace EntityStates.Digger
{
    public class DiggerMain : GenericCharacterMain
    {
        public const float goldRushDuration = 10f;

        public uint moneyTracker;
        // What earlier gains have earned toward the next stack.
        private double stackProgress;

        // A gain in gold earns Gold Rush stacks and refreshes the timers of those already held.
        public void UpdatePassiveBuff()
        {
            uint money = characterBody.master.money;
            if (money > moneyTracker)
            {
                stackProgress += (money - moneyTracker) / Math.Pow(Run.instance.difficultyCoefficient, 1.25) / 5.0;
                while (stackProgress >= 1)
                {
                    characterBody.AddTimedBuff(BuffCatalog.FindBuffIndex("GoldRush"), goldRushDuration);
                    stackProgress--;
                }
                RefreshExistingStacks();
            }
            moneyTracker = money;
        }

        public void RefreshExistingStacks()
        {
            foreach (TimedBuff buff in characterBody.timedBuffs)
            {
                if (buff.buffIndex == BuffCatalog.FindBuffIndex("GoldRush"))
                {
                    buff.timer = goldRushDuration;
                }
            }
        }
    }
}
