// Stand-in for Unity (not Unity): Animator without controllers; it keeps its state and speed and
// advances the state's time with scaled time (one-second clips, as no clips exist here).
using System.Text;

namespace UnityEngine
{
    public enum HumanBodyBones { Head = 10 }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public sealed class Animator : Behaviour
    {
        float vel = 1f, tiempo, ultimo = float.NaN;
        int estado;

        internal override void OnComponentAdded() => ultimo = Time.time;
        internal override void AfterClone() { ultimo = Time.time; tiempo = 0f; }

        // lleva el tiempo del estado hasta ahora (el Animator avanza solo cada cuadro mientras está activo)
        void Avanzar()
        {
            float t = Time.time;
            if (!float.IsNaN(ultimo) && isActiveAndEnabled) tiempo += (t - ultimo) * vel;
            ultimo = t;
        }

        public float speed { get => vel; set { Avanzar(); vel = value; } }
        public bool isHuman => false;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public static int StringToHash(string name) { var b = Encoding.UTF8.GetBytes(name); return (int)~WorldPng.Crc(b, 0, b.Length); }
        public bool HasState(int layerIndex, int stateID) => false;   // sin controlador no hay estados

        public void Play(int stateNameHash, int layer, float normalizedTime) { Avanzar(); estado = stateNameHash; tiempo = normalizedTime; }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration) { Avanzar(); estado = stateHashName; tiempo = 0f; }
        public void Update(float deltaTime) { Avanzar(); tiempo += deltaTime * vel; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Avanzar();
            return new AnimatorStateInfo { normalizedTime = tiempo };
        }
    }
}
