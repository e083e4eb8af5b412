global using Range = UnityEngine.SocialPlatforms.Range;
