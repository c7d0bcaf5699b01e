// Stand-in for the Unity 4 engine's UnityEngine.Behaviour.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				OnEnabledChanged();
			}
		}

		// MonoBehaviour sends OnEnable / OnDisable here.
		internal virtual void OnEnabledChanged()
		{
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; }
		}
	}
}
