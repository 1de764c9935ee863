/*
 * Changes Miner's jump animation and Gold Rush refresh through Harmony patches. Awake binds three
 * config entries, applies the attribute-declared jump patch, then the Gold Rush patches, which are
 * looked up by name at runtime. After each GenericCharacterMain jump attempt, a Miner body below
 * both the speed and Gold Rush stack thresholds has its Body animation layer crossfaded to the
 * plain jump state instead of the flip. For Gold Rush, a prefix on the passive update measures
 * gold gained and sets a shared flag when the gain is below the configured fraction of a stack. A
 * prefix on the stack refresh reads that flag, and the update postfix clears it.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using System;
using System.Reflection;
using UnityEngine;
using EntityStates;

namespace MinerSpeedFlips
{
    /// <summary>
    /// As a soft dependency, the plugin still loads when that mod is absent, and loads after it
    /// when it is present.
    /// </summary>
    [BepInDependency("com.rob.DiggerUnearthed", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(Guid, "Miner Speed Flips", "1.2.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "evrotor.minerspeedflips";

        internal static ConfigEntry<float> FlipSpeedThreshold;
        internal static ConfigEntry<int> GoldRushThreshold;
        internal static ManualLogSource Log;

        // --- Gold Rush fix ---
        // A gold gain worth less than the chosen fraction of one Gold Rush stack does not run
        // DiggerMain.RefreshExistingStacks, so it no longer resets the timer on existing stacks.
        // d = (newMoney - oldMoney); the fraction is d / pow(difficultyCoefficient, 1.25) / 5.
        internal static ConfigEntry<float> RefreshThreshold; // fraction of a stack needed to refresh time, 0 = vanilla

        private void Awake()
        {
            Log = Logger;
            FlipSpeedThreshold = Config.Bind(
                "General",
                "Flip Speed Threshold v2",
                20f,
                "Miner only backflips when jumping with at least this much movement speed (m/s). Below it he jumps normally. For reference, Miner's base sprint speed is around 10. Gold Rush's speed bonus counts toward this."
            );
            GoldRushThreshold = Config.Bind(
                "General",
                "Gold Rush Stack Threshold v5",
                2,
                "Miner also backflips when he has at least this many Gold Rush stacks, regardless of speed. 2 = he needs 2 stacks to start flipping. Set to 0 to disable."
            );
            RefreshThreshold = Config.Bind(
                "Gold Rush",
                "Gold needed to refresh Gold Rush",
                0.25f,
                "Gold Rush resets the timer on all its stacks whenever you gain gold. A gold gain now has to be worth at least this fraction of one Gold Rush stack to do that. 0.25 means tiny trickles (one Life Savings, a few pennies) don't keep it up on their own, but stacking more of them still does. 0 = vanilla behaviour. Small gains always count toward new stacks."
            );
            Harmony harmony = new Harmony(Guid);
            // PatchAll only picks up attributed classes such as JumpPatch; GoldRushFix has no
            // attribute, so Apply patches it separately and can stand down when its targets are
            // not found.
            harmony.PatchAll(typeof(Plugin).Assembly);
            GoldRushFix.Apply(harmony);
        }
    }

    [HarmonyPatch(typeof(GenericCharacterMain), "TryPerformJump")]
    internal static class JumpPatch
    {
        /// <summary>
        /// Both indices are cached after the first successful lookup and looked up again on each
        /// call while still None.
        /// </summary>
        private static BodyIndex minerIndex = BodyIndex.None;
        private static BuffIndex goldRush = BuffIndex.None;

        private static void Postfix(GenericCharacterMain __instance)
        {
            try
            {
                CharacterBody body = __instance.outer != null ? __instance.outer.GetComponent<CharacterBody>() : null;
                if (body == null)
                {
                    return;
                }

                if (minerIndex == BodyIndex.None)
                {
                    minerIndex = BodyCatalog.FindBodyIndex("MinerBody");
                }
                // The None check keeps a body with an unset index from matching when MinerBody was
                // never found.
                if (body.bodyIndex != minerIndex || minerIndex == BodyIndex.None)
                {
                    return;
                }

                if (goldRush == BuffIndex.None)
                {
                    goldRush = BuffCatalog.FindBuffIndex("GoldRush");
                }
                int goldRushStacks = goldRush == BuffIndex.None ? 0 : body.GetBuffCount(goldRush);

                // This is the body's moveSpeed stat, buffs included, not its current velocity; at
                // or above the threshold the vanilla flip is left alone.
                if (body.moveSpeed >= Plugin.FlipSpeedThreshold.Value)
                {
                    return;
                }
                // A threshold of 0 disables this test; with 2, a Miner holding 2 or more stacks
                // keeps the flip.
                if (Plugin.GoldRushThreshold.Value > 0 && goldRushStacks >= Plugin.GoldRushThreshold.Value)
                {
                    return;
                }

                ModelLocator modelLocator = body.modelLocator;
                Animator animator = modelLocator != null && modelLocator.modelTransform != null
                    ? modelLocator.modelTransform.GetComponent<Animator>()
                    : null;
                if (animator == null)
                {
                    return;
                }

                int layer = animator.GetLayerIndex("Body");
                if (layer < 0)
                {
                    return;
                }
                // A 0.1 second fixed-time crossfade on the Body layer replaces whatever animation
                // the jump started there.
                animator.CrossFadeInFixedTime("AscendDescend", 0.1f, layer);
            }
            catch (Exception e)
            {
                // Errors are logged rather than rethrown, so a failure here cannot break the jump
                // itself.
                Plugin.Log.LogError(e);
            }
        }
    }

    internal static class GoldRushFix
    {
        private static FieldInfo tracker;
        /// <summary>
        /// Set by UpdatePrefix and read by RefreshPrefix; while true, every RefreshExistingStacks
        /// call is skipped until UpdatePostfix clears it.
        /// </summary>
        private static bool skip;

        internal static void Apply(Harmony harmony)
        {
            Type diggerMain = AccessTools.TypeByName("EntityStates.Digger.DiggerMain");
            tracker = diggerMain == null ? null : AccessTools.Field(diggerMain, "moneyTracker");
            MethodInfo update = diggerMain == null ? null : AccessTools.Method(diggerMain, "UpdatePassiveBuff");
            MethodInfo refresh = diggerMain == null ? null : AccessTools.Method(diggerMain, "RefreshExistingStacks");
            // If any member is missing, nothing is patched and Gold Rush keeps its vanilla
            // behaviour.
            if (tracker == null || update == null || refresh == null)
            {
                Plugin.Log.LogWarning("Miner's Gold Rush code not found; small-gold fix off.");
                return;
            }

            harmony.Patch(update, prefix: new HarmonyMethod(typeof(GoldRushFix), nameof(UpdatePrefix)), postfix: new HarmonyMethod(typeof(GoldRushFix), nameof(UpdatePostfix)));
            harmony.Patch(refresh, prefix: new HarmonyMethod(typeof(GoldRushFix), nameof(RefreshPrefix)));
        }

        private static void UpdatePrefix(EntityStates.EntityState __instance)
        {
            // Resetting first means every early return below leaves refreshing enabled.
            skip = false;
            try
            {
                if (Plugin.RefreshThreshold.Value <= 0f || Run.instance == null)
                {
                    return;
                }
                CharacterBody body = __instance.outer != null ? __instance.outer.GetComponent<CharacterBody>() : null;
                if (body == null || body.master == null)
                {
                    return;
                }

                double newMoney = body.master.money;
                double oldMoney = Convert.ToDouble(tracker.GetValue(__instance));

                double gained = newMoney - oldMoney;
                if (gained <= 0)
                {
                    return; // lost gold, or no change: vanilla behaviour
                }

                // With difficultyCoefficient 1, a gain of 1 gives 0.2 stacks, below 0.25, so the
                // refresh is skipped; with coefficient 16, pow is 32, and a gain of 40 gives
                // exactly 0.25, which still refreshes.
                double stacksGained = gained / Math.Pow(Run.instance.difficultyCoefficient, 1.25) / 5.0;
                skip = stacksGained < Plugin.RefreshThreshold.Value;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(e);
            }
        }

        private static void UpdatePostfix()
        {
            skip = false;
        }

        /// <summary>
        /// Returning false makes Harmony skip the original method.
        /// </summary>
        private static bool RefreshPrefix()
        {
            return !skip;
        }
    }
}
