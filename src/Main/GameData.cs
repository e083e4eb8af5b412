/*
 * Builds every data asset the game runs on, in one pass in the constructor, and the order of that
 * pass matters. Sounds come first because power-ups, coins, barrels and boxes look them up by key.
 * Power-ups and characters come next because store items and missions refer to them. BuildLevel
 * runs last and sets CoinPrefab before any chunk content runs, because the JumpPath closure reads
 * that field only when Chunk invokes it. The public fields are the result, and GameScene.Load
 * reads them to wire the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game's data assets, as the project's asset files would hold them: sounds and music, power-ups, characters,
/// the store catalogue, offers, mission sets, and the level chunks with their sequences. Art and audio are blank placeholders.
/// Layers: 0 ground and obstacles, 2 pickups and triggers, 5 UI, 8 player.
/// </summary>
public class GameData
{
	/// <summary>
	/// Spacing between lanes: content is placed at x = -Lane, 0 and Lane, so -3, 0 and 3.
	/// </summary>
	public const float Lane = 3f;

	/// <summary>
	/// Parent under which every prefab-like object is built: chunks, character models, the coin
	/// template and the projectile.
	/// </summary>
	public readonly Transform Prefabs = Build.Prefabs("Prefabs");
	/// <summary>
	/// Filled at the start of the constructor; the indexer lookups later throw KeyNotFoundException
	/// if a key is not one of the ten names registered there.
	/// </summary>
	public readonly Dictionary<string, SFXData> Sounds = new Dictionary<string, SFXData>();
	public BackgroundMusicList Music;
	/// <summary>
	/// Set by the constructor through PowerUp&lt;T&gt;; only Magnet ends on collision.
	/// </summary>
	public TimeBasedPowerUp Magnet, Invencible, MultiJump, ExtraJumpSpeed, ScoreMultiplier, UltraSpeed;
	public CharacterData DefaultCharacter;
	/// <summary>
	/// Character adds every character it creates, so the order is Ninja (also DefaultCharacter),
	/// Jumper, Sprinter, Master.
	/// </summary>
	public List<CharacterData> Characters = new List<CharacterData>();
	public StoreData Store;
	/// <summary>
	/// CoinPacks and RevivePacks are filled by BuildStore, smallest pack first; the mystery box
	/// prize table built in GameScene takes CoinPacks[0].
	/// </summary>
	public List<StoreItemSoftCurrency> CoinPacks = new List<StoreItemSoftCurrency>();
	public List<StoreItemRevive> RevivePacks = new List<StoreItemRevive>();
	public StoreItemData MysteryBoxItem;
	/// <summary>
	/// Two offers; Offers[0] is the head-start offer and Offers[1] points at the Sprinter character
	/// item.
	/// </summary>
	public OfferItemData[] Offers;
	public List<MissionSetData> MissionSets = new List<MissionSetData>();
	public LevelChunk EmptyChunk, LandZoneChunk;
	public List<LevelChunk> FlyingChunks = new List<LevelChunk>();
	public List<LevelChunkSequence> Sequences = new List<LevelChunkSequence>();
	/// <summary>
	/// Coin template built by BuildLevel at the origin of Prefabs; JumpPath hands it to
	/// PlayerPathSpawner.
	/// </summary>
	public GameObject CoinPrefab;

	public GameData()
	{
		// Registers ten sound effects under their names; each later Sounds[...] lookup must use
		// one of these keys.
		foreach (string name in new[] { "Coin", "PowerUpStart", "PowerUpEnd", "Purchase", "BoxOpen", "BoxCollect", "Throw", "HitWall", "Destroy", "Click" })
			Sounds[name] = Build.Sound(name);
		// A single music track: the label and clip name both come from RunnerController.VillageBG,
		// with a 120-second clip at half volume.
		BGMData village = Build.Asset<BGMData>(RunnerController.VillageBG, "_backgroundMusicLabel", RunnerController.VillageBG,
			"_backgroundMusic", new AudioClip(RunnerController.VillageBG, 120f), "_volume", 0.5f);
		Music = Build.Asset<BackgroundMusicList>("Music", "_backgroundMusics", new[] { village });

		// The bool is endOnCollision: a collision ends Magnet early, while the other five run
		// their full time.
		Magnet = PowerUp<MagnetPowerUp>("Magnet", true);
		Invencible = PowerUp<InvenciblePowerUp>("Invencible", false);
		MultiJump = PowerUp<MultiJumpPowerUp>("MultiJump", false);
		ExtraJumpSpeed = PowerUp<ExtraJumpSpeedPowerUp>("ExtraJumpSpeed", false);
		ScoreMultiplier = PowerUp<ScoreMultiplierPowerUp>("ScoreMultiplier", false);
		UltraSpeed = PowerUp<UltraSpeedPowerUp>("UltraSpeed", false);

		// The default character is created first, so it is also Characters[0].
		DefaultCharacter = Character("Ninja", CharacterData.CharacterAbility.None);
		CharacterData jumper = Character("Jumper", CharacterData.CharacterAbility.DoubleJump);
		CharacterData sprinter = Character("Sprinter", CharacterData.CharacterAbility.Faster);
		CharacterData master = Character("Master", CharacterData.CharacterAbility.FasterDoubleCoinsDoubleJump);
		// Must follow the power-ups and characters: store items read powerUp.name and each
		// character's CharacterUIPrefab.
		BuildStore(jumper, sprinter, master);
		// Mission sets refer to Magnet, ScoreMultiplier and UltraSpeed, so this must come after
		// those exist.
		BuildMissions();
		BuildLevel();
	}

	private T PowerUp<T>(string name, bool endOnCollision) where T : TimeBasedPowerUp
	{
		// Icon sprite and info key derive from the name, so "Magnet" gives the sprite "MagnetIcon"
		// and the text key "MagnetInfo"; every power-up shares the start and end sounds.
		return Build.Asset<T>(name, "_icon", Build.Sprite(Prefabs, name + "Icon"), "_infoText", name + "Info", "_endOnCollision", endOnCollision,
			"_startSound", Sounds["PowerUpStart"], "_endSound", Sounds["PowerUpEnd"]);
	}

	private CharacterData Character(string name, CharacterData.CharacterAbility ability)
	{
		// The in-game model carries an Animator; the UI model is a separate object one unit lower,
		// used as the store preview.
		GameObject model = Build.Go(name, Prefabs);
		Build.Add<Animator>(model);
		GameObject uiModel = Build.Go(name + "UI", Prefabs, 0f, -1f, 0f);
		CharacterData character = Build.Asset<CharacterData>(name, "_characterPrefab", model, "_characterUIPrefab", uiModel, "_ability", ability);
		Characters.Add(character);
		return character;
	}

	private T Item<T>(string name, string category, int cost, params object[] fields) where T : StoreItemData
	{
		// Common store fields derive from the name: "HeadStart" gives "HeadStartTitle",
		// "HeadStartDescription" and the sprite "HeadStartIcon". The type-specific pairs in fields
		// are applied afterwards in a second Set call.
		T item = Build.Asset<T>(name, "_title", name + "Title", "_description", name + "Description", "_category", category,
			"_icon", Build.Sprite(Prefabs, name + "Icon"), "_softCurrencyCost", cost);
		return Build.Set(item, fields);
	}

	/// <summary>The item is bought with real money, under this product id.</summary>
	private static T Iap<T>(T item, string productId) where T : StoreItemData
	{
		// Writes the product id into the item's IapIdentification; every item passed here is also
		// given a soft-currency cost of 0.
		Build.Set(item.IapIdentification, "_defaultId", productId);
		return item;
	}

	private StoreCategory Category(string name, bool listPreview, params StoreItemData[] items)
	{
		// The items are copied into a new list in argument order, and that order is the order
		// within the category.
		return Build.Data<StoreCategory>("_name", name, "_listPreview", listPreview, "_items", new List<StoreItemData>(items));
	}

	private void BuildStore(CharacterData jumper, CharacterData sprinter, CharacterData master)
	{
		// Each key serves both as the category's name and as the _category of its items.
		const string upgrades = "storeItemCategoryUpgrades", powerUps = "storeItemCategoryPowerUps", characters = "storeItemCategoryCharacters",
			extras = "storeItemCategoryExtras", currency = "storeItemCategoryCurrency";
		// One cost per upgrade level; the same list object is passed to all six upgrade items.
		var upgradeCosts = new List<int> { 500, 1000, 2000, 4000, 8000 };
		var upgradeItems = new List<StoreItemData>();
		// Upgrade items are named after the power-up asset plus "Upgrade", such as
		// "MagnetUpgrade", and are given a base cost of 0.
		foreach (TimeBasedPowerUp powerUp in new[] { Magnet, Invencible, MultiJump, ExtraJumpSpeed, ScoreMultiplier, UltraSpeed })
			upgradeItems.Add(Item<StoreItemPowerUpUpgrade>(powerUp.name + "Upgrade", upgrades, 0, "_powerUp", powerUp, "_costPerLevel", upgradeCosts));
		// The head start is an UltraSpeed pack of one.
		StoreItemData headStart = Item<StoreItemPowerUp>("HeadStart", powerUps, 1500, "_powerUp", UltraSpeed, "_quantity", 1);
		StoreItemData multiplier = Item<StoreItemPowerUp>("ScoreMultiplierPack", powerUps, 1000, "_powerUp", ScoreMultiplier, "_quantity", 1);
		StoreItemData invencible = Item<StoreItemPowerUp>("InvenciblePack", powerUps, 800, "_powerUp", Invencible, "_quantity", 3);
		// Revive packs are bought with real money only; quantities are 1 and 5.
		RevivePacks.Add(Iap(Item<StoreItemRevive>("Revive", powerUps, 0, "_quantity", 1), "com.example.ninjarun.revive1"));
		RevivePacks.Add(Iap(Item<StoreItemRevive>("RevivePack", powerUps, 0, "_quantity", 5), "com.example.ninjarun.revive5"));
		MysteryBoxItem = Item<StoreItemMysteryBox>("MysteryBox", extras, 1200);
		StoreItemData doubleCoins = Item<StoreItemDoubleCoins>("DoubleCoins", extras, 10000);
		StoreItemData skip = Item<StoreItemSkipMission>("SkipMission", extras, 0, "_missionSetIndex", 1);
		// Index order matters: characterItems[2] (Sprinter) is the item behind the second offer.
		// Ninja costs 0, Jumper 3000 coins, Sprinter needs 3 friends, and Master is an in-app
		// purchase.
		StoreItemData[] characterItems =
		{
			Item<StoreItemCharacter>("NinjaCharacter", characters, 0, "_character", DefaultCharacter, "_previewModel", DefaultCharacter.CharacterUIPrefab),
			Item<StoreItemCharacter>("JumperCharacter", characters, 3000, "_character", jumper, "_previewModel", jumper.CharacterUIPrefab),
			Item<StoreItemCharacter>("SprinterCharacter", characters, 0, "_character", sprinter, "_previewModel", sprinter.CharacterUIPrefab, "_friendsNeeded", 3),
			Iap(Item<StoreItemCharacter>("MasterCharacter", characters, 0, "_character", master, "_previewModel", master.CharacterUIPrefab), "com.example.ninjarun.master")
		};
		CoinPacks.Add(Iap(Item<StoreItemSoftCurrency>("CoinsSmall", currency, 0, "_quantity", 5000), "com.example.ninjarun.coins5000"));
		CoinPacks.Add(Iap(Item<StoreItemSoftCurrency>("CoinsLarge", currency, 0, "_quantity", 25000), "com.example.ninjarun.coins25000"));

		// The power-ups category holds headStart, multiplier, invencible, Revive, RevivePack at
		// indexes 0 to 4; the mystery box prizes in GameScene pick items 0, 3 and 1 by index, so
		// reordering here changes those prizes.
		var all = new List<StoreItemData> { headStart, multiplier, invencible };
		all.AddRange(RevivePacks);
		// Category order is upgrades, power-ups, characters, extras, currency, and GameScene
		// reaches the power-ups through Categories[1]; only the characters category uses preview
		// list items.
		Store = Build.Data<StoreData>("_categories", new List<StoreCategory>
		{
			Category(upgrades, false, upgradeItems.ToArray()),
			Category(powerUps, false, all.ToArray()),
			Category(characters, true, characterItems),
			Category(extras, false, MysteryBoxItem, doubleCoins, skip),
			Category(currency, false, CoinPacks.ToArray())
		});
		// Offers[0] must stay the head-start offer: GameScene uses it as the single-time home
		// offer.
		Offers = new[]
		{
			Build.Asset<OfferItemData>("HeadStartOffer", "_description", "HeadStartOfferDescription", "_storeItem", headStart, "_image", new Texture2D(64, 64)),
			Build.Asset<OfferItemData>("SprinterOffer", "_description", "SprinterOfferDescription", "_storeItem", characterItems[2], "_image", new Texture2D(64, 64))
		};
	}

	private MissionSpendCoinsData SpendCoins(int total, MissionData.ResetConditions reset)
	{
		// Spend-coins missions share one text key pair and differ only in total and reset
		// condition.
		return Build.Data<MissionSpendCoinsData>("_total", total, "_textFormat", "MissionSpendCoins", "_progressTextFormat", "MissionSpendCoinsProgress", "_resetConditions", reset);
	}

	private MissionUsePowerUpsData UsePowerUps(PowerUp powerUp, int total, MissionData.ResetConditions reset)
	{
		// A null power-up means any power-up counts and uses the generic text key; otherwise the
		// key is built from the asset name, such as "MissionUseMagnet".
		return Build.Data<MissionUsePowerUpsData>("_powerUp", powerUp, "_total", total, "_textFormat", powerUp == null ? "MissionUsePowerUps" : "MissionUse" + powerUp.name,
			"_progressTextFormat", "MissionUsePowerUpsProgress", "_resetConditions", reset);
	}

	private void BuildMissions()
	{
		// Three sets of rising difficulty: skip costs are 500, 1000 and 2000, and only the third
		// set doubles the reward multiplier.
		MissionSets.Add(Build.Asset<MissionSetData>("MissionSet1", "_costToSkipMissions", 500, "_multiplierReward", 1f,
			"_spendCoinsMissions", new List<MissionSpendCoinsData> { SpendCoins(500, MissionData.ResetConditions.None) },
			"_usePowerUpsMissions", new List<MissionUsePowerUpsData> { UsePowerUps(null, 2, MissionData.ResetConditions.None), UsePowerUps(Magnet, 1, MissionData.ResetConditions.None) }));
		MissionSets.Add(Build.Asset<MissionSetData>("MissionSet2", "_costToSkipMissions", 1000, "_multiplierReward", 1f,
			"_spendCoinsMissions", new List<MissionSpendCoinsData> { SpendCoins(2000, MissionData.ResetConditions.None) },
			"_usePowerUpsMissions", new List<MissionUsePowerUpsData> { UsePowerUps(null, 3, MissionData.ResetConditions.RunStart), UsePowerUps(ScoreMultiplier, 2, MissionData.ResetConditions.CollectCoin) }));
		MissionSets.Add(Build.Asset<MissionSetData>("MissionSet3", "_costToSkipMissions", 2000, "_multiplierReward", 2f,
			"_spendCoinsMissions", new List<MissionSpendCoinsData> { SpendCoins(10000, MissionData.ResetConditions.None) },
			"_usePowerUpsMissions", new List<MissionUsePowerUpsData> { UsePowerUps(UltraSpeed, 2, MissionData.ResetConditions.None), UsePowerUps(null, 10, MissionData.ResetConditions.RunStart) }));
	}

	// Level chunks: a chunk starts at z = 0 and its connector stands at its end; lanes are at x = -3, 0 and 3.

	private LevelChunk Chunk(string name, float length, params System.Action<Transform>[] content)
	{
		// Each chunk is a root object under Prefabs; its content is added as children so it moves
		// with the chunk.
		GameObject root = Build.Go(name, Prefabs);
		// The ground box is centred at length / 2 with depth length, so it spans z 0 to length,
		// and its 1-unit height centred at -0.5 puts its top at y = 0. At 10 wide it covers all
		// three lanes.
		Build.Box(root.transform, "Ground", 0f, -0.5f, length / 2f, 10f, 1f, length);
		// The single connector sits at z = length, the chunk's far end.
		Transform connector = Build.Go("Connector", root.transform, 0f, 0f, length).transform;
		// Content actions run in the order given, after the ground and connector exist.
		foreach (System.Action<Transform> add in content)
			add(root.transform);
		return Build.Add<LevelChunk>(root, "_connectors", new[] { connector });
	}

	private static GameObject Pickup(Transform parent, string name, float x, float y, float z)
	{
		// A unit cube on layer 2; the other pickups are built on top of this.
		BoxCollider box = Build.Box(parent, name, x, y, z, 1f, 1f, 1f, true);
		box.gameObject.layer = 2;
		// The child must be named "Visual": Coin, PowerUpItem and MisteryBox find it by that name.
		Build.Add<MeshRenderer>(Build.Go("Visual", box.transform));
		return box.gameObject;
	}

	private GameObject Coin(Transform parent, float x, float y, float z)
	{
		GameObject coin = Pickup(parent, "Coin", x, y, z);
		// Each coin is worth 1 and spins at 180 per second.
		Build.Add<Coin>(coin, "_collectSound", Sounds["Coin"], "_amount", 1, "_rotationSpeed", 180f, "_visualTransform", coin.transform.Find("Visual"));
		return coin;
	}

	private System.Action<Transform> Coins(float x, float from, float to, float y = 0.5f)
	{
		// Places a coin every 3 units from `from` while z <= to, so Coins(0, 5, 35) puts 11 coins
		// at z 5, 8, ..., 35, and to is included only when to - from is a multiple of 3.
		return parent => { for (float z = from; z <= to; z += 3f) Coin(parent, x, y, z); };
	}

	private static System.Action<Transform> Obstacle(string name, float x, float z, float bottom, float height, float width = 2.8f, float length = 1f)
	{
		// Centring at bottom + height / 2 makes the box span bottom to bottom + height: a JumpBar
		// (0, 1) is jumped over, and a SlideBar (1.4, 3) fills 1.4 to 4.4 and is slid under.
		return parent => Build.Box(parent, name, x, bottom + height / 2f, z, width, height, length);
	}

	private System.Action<Transform> Barrel(float x, float z)
	{
		// A 1.5-unit cube centred at 0.75 so it rests on the ground.
		return parent => Build.Add<Destructable>(Build.Box(parent, "Barrel", x, 0.75f, z, 1.5f, 1.5f, 1.5f).gameObject,
			"_destroySound", Sounds["Destroy"], "_kind", Destructable.Kind.Barrel);
	}

	private System.Action<Transform> PowerUpItem(PowerUp powerUp, float x, float z)
	{
		return parent =>
		{
			// Power-up pickups float at y = 1 and are named after the power-up, such as
			// "MagnetItem".
			GameObject item = Pickup(parent, powerUp.name + "Item", x, 1f, z);
			Build.Add<PowerUpItem>(item, "_powerUp", powerUp, "_visual", item.transform.Find("Visual").gameObject);
		};
	}

	private System.Action<Transform> MisteryBox(float x, float z)
	{
		return parent =>
		{
			GameObject box = Pickup(parent, "MisteryBox", x, 1f, z);
			Build.Add<MisteryBoxItem>(box, "_visual", box.transform.Find("Visual").gameObject, "_collectSound", Sounds["BoxCollect"]);
		};
	}

	private static System.Action<Transform> Trigger<T>(string name, float z, params object[] fields) where T : Component
	{
		return parent =>
		{
			// The trigger is 10 wide and spans y 0 to 40, so a player in either lane, running or
			// flying at the height of the coins, crosses it.
			BoxCollider box = Build.Box(parent, name, 0f, 20f, z, 10f, 40f, 1f, true);
			box.gameObject.layer = 2;
			Build.Add<T>(box.gameObject, fields);
		};
	}

	/// <summary>An oncoming cart that meets the player at z.</summary>
	private System.Action<Transform> Moving(float x, float z)
	{
		return parent =>
		{
			// The cart sits at local origin under a MeetingPoint placed at z, so the chunk content
			// gives the meeting point's position.
			BoxCollider box = Build.Box(Build.Go("MeetingPoint", parent, 0f, 0f, z).transform, "MovingCart", x, 1f, 0f, 2.8f, 2f, 2f);
			Build.Add<Rigidbody>(box.gameObject, "useGravity", false);
			// The negative speed is set on the cart, and the cart's own transform is passed as its
			// trigger.
			Build.Add<Moveable>(box.gameObject, "_speed", -5f, "_trigger", box.transform);
		};
	}

	private System.Action<Transform> JumpPath(float x, float z)
	{
		// Reads CoinPrefab when the closure runs, not when JumpPath is called, so BuildLevel must
		// set CoinPrefab before building this chunk.
		return parent => Build.Add<PlayerPathSpawner>(Build.Go("JumpPath", parent, x, 0.5f, z), "_prefab", CoinPrefab);
	}

	/// <summary>
	/// A tutorial obstacle, solid like the others: instead of a crash, touching it sends the player back to try again.
	/// </summary>
	private LevelChunk TutorialChunk(string name, string obstacle, float bottom, float height, float width, float coinLane)
	{
		// The obstacle's x is Lane - width / 2 + 1.5: a width of 10 gives -0.5 and spans every
		// lane, while the 6-wide Wall gives 1.5, covering x -1.5 to 4.5 and leaving the -Lane lane
		// free, where its coins run.
		return Chunk(name, 40f, Coins(coinLane, 5f, 35f),
			parent => Build.Add<PlayAgainChunkTrigger>(Build.Box(parent, obstacle, Lane - width / 2f + 1.5f, bottom + height / 2f, 25f, width, height, 1f).gameObject));
	}

	private static LevelChunkSequence.Block Block(string name, int repetitions, params LevelChunk[] chunks)
	{
		// Every chunk in a block has random weight 1.
		var list = new List<LevelChunkSequence.BlockChunk>();
		foreach (LevelChunk chunk in chunks)
			list.Add(Build.Data<LevelChunkSequence.BlockChunk>("_prefab", chunk, "_randomWeight", 1f));
		// Minimum and maximum repetitions are both set to repetitions, and every block has chance
		// 1.
		return Build.Data<LevelChunkSequence.Block>("_name", name, "_chance", 1f, "_minRepetitions", repetitions, "_maxRepetitions", repetitions, "_chunks", list);
	}

	private void BuildLevel()
	{
		// Must run before any Chunk call that uses JumpPath.
		CoinPrefab = Coin(Prefabs, 0f, 0f, 0f);
		// The empty chunk also serves as the starting chunk that GameScene places under the
		// player.
		EmptyChunk = Chunk("Empty", 60f);
		LandZoneChunk = Chunk("LandZone", 40f, Trigger<LandZoneTrigger>("LandZoneTrigger", 20f));
		// Flying coins sit at y = 20: the centre lane runs the whole chunk, while the left lane
		// covers its first half and the right lane its second.
		FlyingChunks.Add(Chunk("Flying", 60f, Coins(0f, 3f, 57f, 20f), Coins(-Lane, 3f, 30f, 20f), Coins(Lane, 30f, 57f, 20f)));

		LevelChunk coins = Chunk("CoinLine", 40f, Coins(0f, 5f, 35f));
		LevelChunk jump = Chunk("JumpObstacle", 40f, Obstacle("JumpBar", 0f, 20f, 0f, 1f, 10f), Coins(-Lane, 5f, 35f));
		LevelChunk slide = Chunk("SlideObstacle", 40f, Obstacle("SlideBar", 0f, 20f, 1.4f, 3f, 10f), Coins(Lane, 5f, 35f));
		// Walls in lanes 0 and Lane span z 22 to 28 (centre 25, length 6), so the only open path
		// is the -Lane lane, where the coins run.
		LevelChunk dodge = Chunk("DodgeObstacle", 40f, Obstacle("Wall", 0f, 25f, 0f, 4f, 2.8f, 6f), Obstacle("Wall", Lane, 25f, 0f, 4f, 2.8f, 6f), Coins(-Lane, 10f, 35f));
		LevelChunk barrels = Chunk("Barrels", 40f, Barrel(0f, 25f), Barrel(-Lane, 30f), Coins(Lane, 5f, 35f));
		LevelChunk powerUps = Chunk("PowerUps", 40f, PowerUpItem(Magnet, 0f, 15f), PowerUpItem(ScoreMultiplier, -Lane, 25f), PowerUpItem(Invencible, Lane, 25f), Coins(0f, 20f, 35f));
		LevelChunk specials = Chunk("Specials", 40f, PowerUpItem(MultiJump, 0f, 10f), PowerUpItem(ExtraJumpSpeed, -Lane, 20f), PowerUpItem(UltraSpeed, Lane, 30f), MisteryBox(0f, 30f));
		LevelChunk boxes = Chunk("MisteryBoxes", 40f, MisteryBox(0f, 15f), MisteryBox(-Lane, 30f), Coins(Lane, 5f, 35f));
		// The longer 60-unit chunk leaves room for the cart, which is placed at z = 40.
		LevelChunk moving = Chunk("MovingObstacle", 60f, Moving(0f, 40f), Coins(-Lane, 5f, 55f));
		LevelChunk jumpPath = Chunk("JumpPathCoins", 40f, Obstacle("JumpBar", 0f, 20f, 0f, 1f, 10f), JumpPath(0f, 15f));
		LevelChunk speedUp = Chunk("SpeedUp", 40f, Trigger<MaxSpeedTrigger>("MaxSpeedTrigger", 20f, "_speedIncrease", 1f), Coins(0f, 5f, 35f));
		LevelChunk autoSpeed = Chunk("AutoSpeed", 40f, Trigger<AutoMaxSpeedTrigger>("AutoMaxSpeedTrigger", 20f, "_autoMaxSpeed", true), Coins(-Lane, 5f, 35f));
		// The curve trigger carries its own 2-second "CurveLeft" clip.
		LevelChunk curve = Chunk("Curve", 40f, Trigger<CurvatureAnimationTrigger>("CurveTrigger", 10f, "_clip", Build.Clip("CurveLeft", 2f)), Coins(Lane, 5f, 35f));

		// The tutorial plays once through: a coin line, then the jump, slide and dodge tutorial
		// chunks.
		Sequences.Add(Build.Asset<LevelChunkSequence>("Tutorial", "_blocks", new List<LevelChunkSequence.Block>
		{
			Block("Start", 1, coins), Block("Jump", 1, TutorialChunk("TutorialJump", "JumpBar", 0f, 1f, 10f, -Lane)),
			Block("Slide", 1, TutorialChunk("TutorialSlide", "SlideBar", 1.4f, 3f, 10f, Lane)), Block("Dodge", 1, TutorialChunk("TutorialDodge", "Wall", 0f, 4f, 6f, -Lane))
		}));
		// Warmup repeats coins and power-ups twice; the "Endless" block draws from every regular
		// chunk, each with equal weight.
		Sequences.Add(Build.Asset<LevelChunkSequence>("Endless", "_blocks", new List<LevelChunkSequence.Block>
		{
			Block("Warmup", 2, coins, powerUps),
			Block("Endless", 0, coins, jump, slide, dodge, barrels, powerUps, specials, boxes, moving, jumpPath, speedUp, autoSpeed, curve)
		}));
	}
}
