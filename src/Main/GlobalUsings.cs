// Unity's .NET had no System.Range: in the game's files Range means the social platforms' Range (FacebookPlatform).
global using Range = UnityEngine.SocialPlatforms.Range;
