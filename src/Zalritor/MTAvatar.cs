/*
 * Builds a character avatar from a '|'-separated config string. In game (isEditor false), bots get
 * a random config and players get theirs from the network player; the character is then built from
 * a bundled prefab pack or through CharacterGenerator. In editor mode, OnGUI lets the user step
 * through characters and body parts and saves each config to PlayerPrefs under prefName. Update
 * polls the generator and, once a config is ready and not yet applied, generates a new character
 * or changes the existing one, steered by usingLatestConfig and newCharacterRequested.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Zalritor
{
	public class MTAvatar : MonoBehaviour
	{
		public static string prefName = "MotorToonsAvatar";
		bool newCharacterRequested = true;
		bool firstCharacter = true;
		public bool isDataLocal;
		public GameObject allFabs;
		public Texture bgPanel;
		GameObject allFabsObj;
		Material[]	_materials;

		CharacterGenerator generator;
		GameObject character;		
		bool usingLatestConfig;
		string nonLoopingAnimationToPlay;
		
		// Animation
		private const float fadeLength = 0.6f;
		
		// GUI properties
		private const int typeWidth = 80;
		private const int buttonWidth = 20;


		private PlayerEntity car;
		private mgNetPlayer netPlayer;



		public bool isEditor = true;


		IEnumerator Start()
		{
			if (isEditor == false)
			{
				this.car = this.transform.root.GetComponent<PlayerEntity>();
				this.netPlayer = this.transform.root.GetComponent<mgNetPlayer>();
				// Bots get a random config at once; isDataLocal chooses between the prefab pack
				// and CharacterGenerator.
				if (this.car != null && this.car.player.isBot)
				{
					if (this.isDataLocal)
					{
						this.createCharacterLocal(mgNetPlayer.getRndAvatarConfig());
					}
					else
					{
						this.startCreateCharacter(mgNetPlayer.getRndAvatarConfig());
					}
				}
				else
				{
					if (this.netPlayer != null)
					{
						// Polls every 0.3 s until the network player has a non-empty config; with
						// no mgNetPlayer, nothing is built.
						for (; this.netPlayer.avatarConfig.Length == 0; )
						{
							yield return new WaitForSeconds(0.3f);
						}
						if (this.isDataLocal)
						{
							this.createCharacterLocal(this.netPlayer.avatarConfig);
						}
						else
						{
							this.startCreateCharacter(this.netPlayer.avatarConfig);
						}
					}
				}
			}
			else
			{
				// Editor mode waits a frame at a time for the generator, then restores the saved
				// config or falls back to a random female one; Update builds the character once
				// the config is ready.
				while (!CharacterGenerator.ReadyToUse)
				{
					yield return 0;
				}
				if (PlayerPrefs.HasKey(prefName))
				{
					generator = CharacterGenerator.CreateWithConfig(PlayerPrefs.GetString(prefName));
				}
				else
				{
					generator = CharacterGenerator.CreateWithRandomConfig("Female");
				}
			}	
		}


		public void createCharacterLocal(string config)
		{
			// Only the local player's own avatar writes its config to PlayerPrefs, so other
			// players' avatars never overwrite it.
			if (this.netPlayer == Game.s.client.netPlayer)
			{
				PlayerPrefs.SetString(prefName, config);
			}


			// The prefab pack is attached at this transform's origin with unit scale, and its
			// MaterialPack supplies the materials looked up by name below.
			allFabsObj = Instantiate(this.allFabs);
			allFabsObj.transform.parent 		= this.transform;
			allFabsObj.transform.localPosition 	= Vector3.zero;
			allFabsObj.transform.localRotation 	= Quaternion.identity;
			allFabsObj.transform.localScale 	= new Vector3(1f,1f,1f);
			
			this._materials = allFabsObj.GetComponent<MaterialPack>().materials;


			// example:
			// male|male_face1|male_face1_skin_1|male_hair2|male_hair2_hair_6|male_pants1|male_pants1_pants_4|male_shirt1|male_shirt1_1|male_shoes1|male_shoes1_shoes_4    



			string[] splitconfig = config.Split('|');

			// what gender?
			string gender = splitconfig[0];
			GameObject PARENT = allFabsObj.transform.Find(gender).gameObject;
			PARENT.SetActive(true);



			// After the gender entry, entries are read in pairs and only the second of each pair
			// is used. For "male_face1" then "male_face1_skin_1", the name splits into male,
			// face1, skin and 1, so child "face1" under the gender object is activated and given
			// material "male_face1_skin_1".
			int q = 1;
			while (q < splitconfig.Length)
			{
				string element = splitconfig[q]; q += 1;

				string material = splitconfig[q]; q += 1;

				string[] tuples = material.Split('_');
				string child = tuples[0];
				GameObject CHILD = PARENT.transform.Find(tuples[1]).gameObject;
				CHILD.SetActive(true);

				CHILD.GetComponent<Renderer>().material = this.getMaterialNamed(material);
			}


		}
		
		
		/// <summary>
		/// Linear search by exact name; returns null when nothing matches.
		/// </summary>
		Material getMaterialNamed(string matName)
		{
			foreach (Material mat in this._materials)
			{
				if (mat.name == matName)
				{
					return mat;
				}
			}
			
			return null;
		}
		

		public void startCreateCharacter(string config)
		{
			print("startCreateCharacter:" + config);
			StartCoroutine(this.createCharacter(config));
		}
		
		
		IEnumerator createCharacter(string config)
		{
			while (!CharacterGenerator.ReadyToUse)
			{
				yield return new WaitForSeconds(0.5f);
			}
			
			// A config of zero or one characters means none was given, so a random gender is
			// picked: Male when Random.value exceeds 0.5, otherwise Female. Either way the result
			// is parented to this object's parent.
			if (config.Length > 1)
			{
				generator = CharacterGenerator.CreateWithConfig(config);
				generator.assignParent(this.transform.parent);
			}
			else
			{
				string gender = "Female";
				if (UnityEngine.Random.value > 0.5f)
				{
					gender = "Male";
				}
				
				generator = CharacterGenerator.CreateWithRandomConfig(gender);
				generator.assignParent(this.transform.parent);
			}	
		}
		
		
		void playInitAnim()
		{
			string loopingAnimationToPlay = "idle1";

			if (this.isEditor == false)
			{
				loopingAnimationToPlay = "drive";
			}

			
			character.GetComponent<Animation>().Play(loopingAnimationToPlay);
			character.GetComponent<Animation>()[loopingAnimationToPlay].wrapMode = WrapMode.Loop;
			print("LOOP:" + loopingAnimationToPlay);
		}
		
		
		
		void Update()
		{
			if (generator == null)
			{
				return;
			}
			
			if (usingLatestConfig)
			{
				return;
			}
			
			if (!generator.ConfigReady)
			{
				return;
			}
			
			// Set before generating so each ready config is built only once; ChangeCharacter and
			// ChangeElement clear it to request another build.
			usingLatestConfig = true;
			
			if (newCharacterRequested)
			{
				// Remove our character if it already exists before creating a new one.
				// Note we're also instantly destroying it because this is just demo code.
				// For your application you'll want to fade them out, pool these objects
				// or do something else more interesting than Destroy with them, rather 
				// than just removing the old character while a new one is built.
				Destroy(character);
				
				character = generator.Generate();
				
				
				playInitAnim();
				
				
				newCharacterRequested = false;


				// In the editor, only the first character built plays walkin, on layer 1 at full
				// weight, and only if that clip exists.
				if (this.isEditor)
				{
					if (!firstCharacter)
					{
						return;
					}

					firstCharacter = false;
					
					if (character.GetComponent<Animation>()["walkin"] == null)
					{
						return;
					}
					
					// Setup animation for a character coming in
					character.GetComponent<Animation>()["walkin"].layer = 1;
					character.GetComponent<Animation>().CrossFade("walkin", fadeLength);
					character.GetComponent<Animation>()["walkin"].weight = 1.0f;
					
					// Make sure we're seeing the character come in
					character.GetComponent<SkinnedMeshRenderer>().updateWhenOffscreen = true;
				}
			}
			else
			{
				// Change the existing character
				character = generator.Generate(character);
				
				// An animation queued by ChangeElement is cross-faded once on layer 1 and then
				// cleared.
				if (nonLoopingAnimationToPlay != null)
				{
					character.GetComponent<Animation>()[nonLoopingAnimationToPlay].layer = 1;
					character.GetComponent<Animation>().CrossFade(nonLoopingAnimationToPlay, fadeLength);
					nonLoopingAnimationToPlay = null;
				}
			}
		}
		
		
		
		void OnGUI()
		{
			if (this.isEditor == false)
			{
				return;
			}


			if (generator == null)
			{
				return;
			}

			// Buttons stay disabled while a new config loads or the walk-in plays, so no change is
			// made mid-build.
			GUI.enabled = (usingLatestConfig && !character.GetComponent<Animation>().IsPlaying("walkin"));
			
			Rect area = new Rect(40f, 60f, 128f, 500f);

			Rect bgPos = new Rect(0, 0, bgPanel.width, bgPanel.height);
			GUI.Label(bgPos, bgPanel);
			
			GUILayout.BeginArea(area);
			
			//////////////////////////////
			// Character

			
			GUILayout.BeginHorizontal();
			
			if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
			{
				ChangeCharacter(false);
			}
			
			GUILayout.Box("Character", GUILayout.Width(typeWidth));
			
			if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
			{
				ChangeCharacter(true);
			}
			
			GUILayout.EndHorizontal();


			//////////////////////////////
			// Head
			
			AddCategory("face", "Head", null);
			
			//////////////////////////////
			// Eyes

			AddCategory("eyes", "Eyes", null);
			
			//////////////////////////////
			// Hair

			AddCategory("hair", "Hair", null);
			
			//////////////////////////////
			// Shirt

			AddCategory("top", "Shirt", "item_shirt");
		
			//////////////////////////////
			// Pants			

			AddCategory("pants", "Pants", "item_pants");
			
			//////////////////////////////
			// Shoes
			
			AddCategory("shoes", "Shoes", "item_boots");

			
			
			// Indicate to the player that we're talking to the server
			GUI.enabled = true;
			// GUI.enabled was reset just above so this box is not greyed out. Progress 0.42 shows
			// "Downloading 42%"; exactly 1 shows "Loading".
			if (!usingLatestConfig)
			{
				float progress = generator.CurrentConfigProgress;
				
				string progressText = "Loading";
				
				if (progress != 1)
				{
					progressText = "Downloading " + (int)(progress*100)+"%";
				}
				
				GUILayout.Box(progressText);
			}		
			
			GUILayout.EndArea();
		}
		
		
		
		/// <summary>
		/// One row of back and forward buttons around a label; anim is the clip played after a
		/// change, and it is null for face, eyes and hair.
		/// </summary>
		void AddCategory(string category, string displayName, string anim)
		{
			GUILayout.BeginHorizontal();
			
			if (GUILayout.Button("<", GUILayout.Width(buttonWidth)))
			{
				ChangeElement(category, false, anim);
			}
			
			GUILayout.Box(displayName, GUILayout.Width(typeWidth));
			
			if (GUILayout.Button(">", GUILayout.Width(buttonWidth)))
			{
				ChangeElement(category, true, anim);
			}
			
			GUILayout.EndHorizontal();
		}
		
		
		
		/// <summary>
		/// Requests a full rebuild, so Update destroys the old character and generates a new one;
		/// the new config is saved at once.
		/// </summary>
		void ChangeCharacter(bool next)
		{
			generator.ChangeCharacter(next);
			
			usingLatestConfig = false;
			newCharacterRequested = true;


			PlayerPrefs.SetString(prefName, this.generator.GetConfig());
			print(PlayerPrefs.GetString(prefName));
		}
		
		
		
		/// <summary>
		/// Leaves newCharacterRequested alone, so Update regenerates the existing character in
		/// place; the clip is queued only if it is not already playing.
		/// </summary>
		void ChangeElement(string catagory, bool next, string anim)
		{
			generator.ChangeElement(catagory, next);
			
			usingLatestConfig = false;


			if (!character.GetComponent<Animation>().IsPlaying(anim))
			{
				nonLoopingAnimationToPlay = anim;
			}


			PlayerPrefs.SetString(prefName, generator.GetConfig());
			print (PlayerPrefs.GetString(prefName));
		}
	}
}
