/*
 * Persists settings, campaign progress and the economy in PlayerPrefs under versioned key
 * prefixes, and maps ranked ratings to tiers. Stored numbers are clamped or sanitized when read,
 * so edited or corrupt values fall back into range. Each setter saves to PlayerPrefs at once.
 * Graphics and skin changes are also applied immediately.
 */
using UnityEngine;

namespace SnowballSquad {
public static class GamePreferences{
 internal static string Prefix="SnowballSquad.settings.v1.";
 /// <summary>
 /// Non-finite values return the fallback and others are clamped; for example, a stored aim of 3
 /// reads as 1.5.
 /// </summary>
 static float Read(string key,float fallback,float min,float max){float v=PlayerPrefs.GetFloat(Prefix+key,fallback);return float.IsNaN(v)||float.IsInfinity(v)?fallback:Mathf.Clamp(v,min,max);}
 /// <summary>
 /// Non-finite values are ignored silently, and the rest are clamped before saving.
 /// </summary>
 static void Save(string key,float value,float min,float max){if(float.IsNaN(value)||float.IsInfinity(value))return;PlayerPrefs.SetFloat(Prefix+key,Mathf.Clamp(value,min,max));PlayerPrefs.Save();}
 public static float MusicVolume{get=>Read("music",.35f,0,1);set=>Save("music",value,0,1);}
 public static float SfxVolume{get=>Read("sfx",.8f,0,1);set=>Save("sfx",value,0,1);}
 public static float AimSensitivity{get=>Read("aim",1,.5f,1.5f);set=>Save("aim",value,.5f,1.5f);}
 public static float MoveSensitivity{get=>Read("move",1,.5f,1.5f);set=>Save("move",value,.5f,1.5f);}
 public static int Graphics{get=>Mathf.Clamp(PlayerPrefs.GetInt(Prefix+"graphics",1),0,2);set{PlayerPrefs.SetInt(Prefix+"graphics",Mathf.Clamp(value,0,2));PlayerPrefs.Save();ApplyGraphics();}}
 /// <summary>
 /// vSync is turned off so targetFrameRate takes effect; level 0 drops to 30 fps with no shadows or
 /// antialiasing and half-resolution textures, and level 2 uses 4x antialiasing, high-resolution
 /// shadows to 90 units and two cascades.
 /// </summary>
 public static void ApplyGraphics(){int level=Graphics;QualitySettings.vSyncCount=0;
  Application.targetFrameRate=level==0?30:60;
  QualitySettings.antiAliasing=level==0?0:(level==1?2:4);QualitySettings.shadows=level==0?ShadowQuality.Disable:ShadowQuality.All;
  QualitySettings.shadowResolution=level==2?ShadowResolution.High:ShadowResolution.Medium;QualitySettings.shadowDistance=level==0?0:(level==1?60:90);
  QualitySettings.shadowCascades=level==2?2:0;
  QualitySettings.lodBias=level==0?.7f:(level==1?1f:1.5f);
  QualitySettings.globalTextureMipmapLimit=level==0?1:0;}
 /// <summary>
 /// Deleting the keys makes every getter return its default, then graphics are reapplied.
 /// </summary>
 public static void Reset(){string[] keys={"music","sfx","aim","move","graphics"};foreach(string k in keys)PlayerPrefs.DeleteKey(Prefix+k);PlayerPrefs.Save();ApplyGraphics();}
}

public static class LocalProgress{
 const string Prefix="SnowballSquad.v1.";
 /// <summary>
 /// Stars on battle 9 force 10 unlocked, and the result is capped at the last battle index.
 /// </summary>
 public static int Unlocked=>Mathf.Clamp(Mathf.Max(PlayerPrefs.GetInt(Prefix+"unlocked",0),Stars(9)>0?10:0),0,Campaign.Battles.Length-1);
 public static int Stars(int level)=>Mathf.Clamp(PlayerPrefs.GetInt(Prefix+"stars."+level,0),0,3);
 /// <summary>
 /// Stars never drop and a completion counts as at least one; for example, Complete(2,0) stores 1
 /// star if none existed and unlocks battle 3.
 /// </summary>
 public static void Complete(int level,int stars){if(level<0||level>=Campaign.Battles.Length)return;PlayerPrefs.SetInt(Prefix+"stars."+level,Mathf.Max(Stars(level),Mathf.Clamp(stars,1,3)));PlayerPrefs.SetInt(Prefix+"unlocked",Mathf.Max(Unlocked,Mathf.Min(Campaign.Battles.Length-1,level+1)));PlayerPrefs.Save();}
 public static bool Sound{get=>PlayerPrefs.GetInt(Prefix+"sound",1)!=0;set{PlayerPrefs.SetInt(Prefix+"sound",value?1:0);PlayerPrefs.Save();}}
 public static bool Haptics{get=>PlayerPrefs.GetInt(Prefix+"haptics",1)!=0;set{PlayerPrefs.SetInt(Prefix+"haptics",value?1:0);PlayerPrefs.Save();}}
}

public static class PlayerEconomy{
 internal static string Prefix="SnowballSquad.economy.v1.";
 public static readonly string[] Skins={"Glacier","Berry frost","Golden hour","Polar blue"};
 public static readonly int[] Prices={0,150,250,350};
 public static readonly Color[] Colors={new Color(.06f,.61f,.60f),new Color(.64f,.24f,.48f),new Color(.96f,.65f,.12f),new Color(.55f,.75f,.86f)};
 public static int Coins=>Mathf.Max(0,PlayerPrefs.GetInt(Prefix+"coins",0));
 public static int XP=>Mathf.Max(0,PlayerPrefs.GetInt(Prefix+"xp",0));
 /// <summary>
 /// Integer division: 600 XP is level 3.
 /// </summary>
 public static int Level=>1+XP/250;
 public static int Equipped=>Mathf.Clamp(PlayerPrefs.GetInt(Prefix+"equipped",0),0,3);
 /// <summary>
 /// Skin 0 is free and always owned; indices outside 1 to 3 are never owned.
 /// </summary>
 public static bool Owned(int skin)=>skin==0||(skin>0&&skin<4&&PlayerPrefs.GetInt(Prefix+"skin."+skin,0)==1);
 /// <summary>
 /// A win pays 40 coins and 120 XP, and a loss pays 10 and 40, both capped at one million.
 /// </summary>
 public static void Reward(bool win){PlayerPrefs.SetInt(Prefix+"coins",Mathf.Min(1000000,Coins+(win?40:10)));PlayerPrefs.SetInt(Prefix+"xp",Mathf.Min(1000000,XP+(win?120:40)));PlayerPrefs.Save();}
 public static bool BuyOrEquip(int skin){if(skin<0||skin>=Skins.Length)return false;
  // Coins are deducted and ownership is recorded before equipping; too few coins returns false
  // with nothing changed.
  if(!Owned(skin)){if(Coins<Prices[skin])return false;PlayerPrefs.SetInt(Prefix+"coins",Coins-Prices[skin]);PlayerPrefs.SetInt(Prefix+"skin."+skin,1);}
  PlayerPrefs.SetInt(Prefix+"equipped",skin);PlayerPrefs.Save();ApplyLook();return true;
 }

 public static void ApplyLook(){
  // Equipped is clamped to 0 to 3, matching the four Colors; seams use the same color at 62%
  // brightness.
  if(WorldArt.PlayerCoat)WorldArt.PlayerCoat.color=Colors[Equipped];
  if(WorldArt.PlayerSeams)WorldArt.PlayerSeams.color=Colors[Equipped]*.62f;
 }
 public static bool Claimed(int tier)=>PlayerPrefs.GetInt(Prefix+"winter1.tier."+tier,0)==1;
 /// <summary>
 /// Tier n needs at least n*250 XP and pays 50 coins once; for example, 600 XP allows tiers 1 and
 /// 2.
 /// </summary>
 public static bool Claim(int tier){if(tier<1||tier>10||XP<tier*250||Claimed(tier))return false;
  PlayerPrefs.SetInt(Prefix+"winter1.tier."+tier,1);PlayerPrefs.SetInt(Prefix+"coins",Coins+50);PlayerPrefs.Save();return true;}
}

public static class RankedProgress{
 public static readonly string[] Names={"BRONZE","SILVER","GOLD","PLATINUM","DIAMOND","AURORA"};
 public static readonly int[] Floors={0,900,1100,1300,1500,1800};
 /// <summary>
 /// Scans from the highest floor down; 1250 returns 2, and anything under 0 also returns 0.
 /// </summary>
 public static int Tier(int rating){for(int i=Floors.Length-1;i>=0;i--)if(rating>=Floors[i])return i;return 0;}
 /// <summary>
 /// 1250 gives (1250-1100)/200 = .75; the top tier has no next floor, so it reports full progress.
 /// </summary>
 public static float Progress(int rating){int tier=Tier(rating);if(tier==5)return 1;return Mathf.Clamp01((rating-Floors[tier])/(float)(Floors[tier+1]-Floors[tier]));}
}
}
