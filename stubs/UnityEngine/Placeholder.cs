namespace UnityEngine { } namespace UnityEngine.SocialPlatforms { }
