// Stand-in for the game, Risk of Rain 2: its bodies, masters, run and catalogs (RoR2) and its
// character states (EntityStates), as far as the plugin and the other stand-ins use them.
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public enum BuffIndex
    {
        None = -1
    }

    // The game registers each body's and buff's name here; its index is its place in the list.
    public static class BodyCatalog
    {
        public static readonly List<string> bodyNames = new List<string>();

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            return (BodyIndex)bodyNames.IndexOf(bodyName);
        }
    }

    public static class BuffCatalog
    {
        public static readonly List<string> buffNames = new List<string>();

        public static BuffIndex FindBuffIndex(string buffName)
        {
            return (BuffIndex)buffNames.IndexOf(buffName);
        }
    }

    public class TimedBuff
    {
        public BuffIndex buffIndex;
        public float timer;
    }

    public class CharacterBody : MonoBehaviour
    {
        public BodyIndex bodyIndex;
        public float moveSpeed;
        public CharacterMaster master = new CharacterMaster();
        public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public ModelLocator modelLocator => GetComponent<ModelLocator>();

        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            timedBuffs.Add(new TimedBuff { buffIndex = buffType, timer = duration });
        }

        public int GetBuffCount(BuffIndex buffType)
        {
            return timedBuffs.Count(buff => buff.buffIndex == buffType);
        }
    }

    public class CharacterMaster
    {
        public uint money;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class EntityStateMachine : MonoBehaviour
    {
    }

    public class Run
    {
        public static Run instance;
        public float difficultyCoefficient;
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;

        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
    }

    public class GenericCharacterMain : EntityState
    {
        // The model plays the jump animation on its "Body" layer: for the Miner, his backflip.
        public void TryPerformJump()
        {
            Animator animator = characterBody.modelLocator.modelTransform.GetComponent<Animator>();
            animator.CrossFadeInFixedTime("Jump", 0f, animator.GetLayerIndex("Body"));
        }
    }
}
