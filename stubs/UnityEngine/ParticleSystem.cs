// Stand-in for the Unity 4 engine's UnityEngine.ParticleSystem: keeps its emission rate; nothing is emitted.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float emissionRate = 10f;
	}
}
