// The start: loads the plugin as BepInEx and Unity do, then runs one jump or gold gain.
using EntityStates.Digger;
using RoR2;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace MinerSpeedFlips.Example
{
    public static class Program
    {
        /// <summary>
        /// Reads the first argument as the mode and parses all later ones as invariant-culture
        /// floats, so "gold 1 100 110" gives [1, 100, 110]; too few numbers throw
        /// IndexOutOfRangeException and non-numeric text throws FormatException.
        /// </summary>
        public static void Main(string[] args)
        {
            Load();
            float[] values = args.Skip(1).Select(arg => float.Parse(arg, CultureInfo.InvariantCulture)).ToArray();
            if (args.FirstOrDefault() == "jump")
            {
                // The stack count is truncated to int, so 2.9 means two stacks.
                Console.WriteLine($"speed {values[0]}, stacks {values[1]}: {Jump("MinerBody", values[0], (int)values[1])}");
            }
            else if (args.FirstOrDefault() == "gold")
            {
                float[] timers = Timers(Gold(values[0], (uint)values[1], (uint)values[2]));
                Console.WriteLine($"{timers.Length} stacks, time left: {string.Join(", ", timers)}");
            }
            else
            {
                Console.WriteLine("usage: jump SPEED STACKS | gold COEFFICIENT FROM TO");
            }
        }

        // The game registers the Miner and Gold Rush; BepInEx adds the plugin to a GameObject.
        public static void Load()
        {
            BodyCatalog.bodyNames.Add("MinerBody");
            BuffCatalog.buffNames.Add("GoldRush");
            // Spawn looks up the body and buff indices by these names, so Load must run before
            // Jump or Gold; each call adds another plugin component.
            new GameObject().AddComponent<Plugin>();
        }

        // A body whose model's Animator has a "Body" layer, with Gold Rush stacks at half time.
        public static DiggerMain Spawn(string bodyName, float moveSpeed, int goldRushStacks)
        {
            GameObject model = new GameObject();
            model.AddComponent<Animator>().layerNames.Add("Body");
            GameObject gameObject = new GameObject();
            gameObject.AddComponent<ModelLocator>().modelTransform = model.transform;
            CharacterBody body = gameObject.AddComponent<CharacterBody>();
            body.bodyIndex = BodyCatalog.FindBodyIndex(bodyName);
            body.moveSpeed = moveSpeed;
            for (int i = 0; i < goldRushStacks; i++)
            {
                // Every stack starts at half the full duration, so a caller can tell whether a
                // stack was later refreshed to full length.
                body.AddTimedBuff(BuffCatalog.FindBuffIndex("GoldRush"), DiggerMain.goldRushDuration / 2);
            }
            // The state is given no body directly; it is tied only to a state machine on the
            // body's GameObject.
            return new DiggerMain { outer = gameObject.AddComponent<EntityStateMachine>() };
        }

        public static string Jump(string bodyName, float moveSpeed, int goldRushStacks)
        {
            DiggerMain state = Spawn(bodyName, moveSpeed, goldRushStacks);
            state.TryPerformJump();
            // Returns the name stored for the first animator layer, the single "Body" layer Spawn
            // added, such as "Jump" or "AscendDescend".
            return state.characterBody.modelLocator.modelTransform.GetComponent<Animator>().layerStates[0];
        }

        public static DiggerMain Gold(float difficultyCoefficient, uint fromMoney, uint toMoney)
        {
            // Run.instance is replaced on every call, so the last coefficient given is the one in
            // force.
            Run.instance = new Run { difficultyCoefficient = difficultyCoefficient };
            DiggerMain state = Spawn("MinerBody", 0f, 1);
            // The body starts with one Gold Rush stack, and UpdatePassiveBuff sees money rise from
            // fromMoney to toMoney.
            state.moneyTracker = fromMoney;
            state.characterBody.master.money = toMoney;
            state.UpdatePassiveBuff();
            return state;
        }

        public static float[] Timers(DiggerMain state)
        {
            // One timer per timed buff entry, in the body's stored order.
            return state.characterBody.timedBuffs.Select(buff => buff.timer).ToArray();
        }
    }
}
