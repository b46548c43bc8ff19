/*
 * Runs the pre-race start signal. startFlagGirl places and animates a flag figure ahead of the
 * client car, while the startCountdown coroutine steps the red, yellow and green lights with
 * sounds and then destroys the stoplight; FixedUpdate moves the object once the sequence is
 * active.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor {
  public class Stoplight : MonoBehaviour {
    public bool isActive;
    public bool isFlagGirlActive;
    public Light redLight;
    public Light yellowLight;
    public Light greenLight;
    public GameObject FlagGirl;
    public GameObject FlagGirlBody;
    public GameObject FlagStick;
    /// <summary>
    /// Static step counter shared by every Stoplight, reset in Awake and advanced by
    /// startCountdown.
    /// </summary>
    public static int cCount;
    public float countTime = 2.0f;

    //--Sounds
    public AudioClip snd_ignition;
    public AudioClip snd_Count;
    public AudioClip snd_Go;
    public AudioClip snd_Gunshot;
    AudioSource snd;
    Game g;

    void Awake() {
      g = Game.s;
      cCount=0;

      if (FlagGirlBody) {
        FlagGirlBody.SetActive(false);
        FlagStick.SetActive(false);
      }
    }

    public void startFlagGirl() {		
      isFlagGirlActive = true;
      if (FlagGirl != null) {
        // Moves the scene object named FlagGirl 9 units ahead of and 4 units left of the client
        // car, keeping its own height.
        Transform myObj = GameObject.Find("FlagGirl").transform;
        float yy;
        yy = myObj.position.y;
        myObj.position = g.client.tf.position + g.client.tf.forward * 9 - g.client.tf.right * 4;
        myObj.position = new Vector3(myObj.position.x, yy, myObj.position.z);
        FlagGirlBody.SetActive(true);
        FlagStick.SetActive(true);
        FlagGirl.GetComponent<Animation>().Play();
      }
    }
    //Countdown before start of the game
    public IEnumerator startCountdown() {
      print("stoplight:startCountdown!");
			isActive = true;
      Light[] lights = new Light[]{ redLight, yellowLight, greenLight};
      foreach(Light curLight in lights){
        curLight.gameObject.SetActive(false);
      }
      
      //Played sounds
      snd = gameObject.AddComponent<AudioSource>();
      snd.dopplerLevel=0;
      // Runs steps 1 to 4, each followed by countTime: step 1 plays the ignition and count sounds
      // with red, step 2 count and yellow, step 3 go, gunshot and green, and step 4 is silent with
      // no light change. With countTime 2, the object is destroyed after 8 s.
      while (cCount++<4){
				
        if(cCount==1)
          snd.PlayOneShot(snd_ignition, g.sfxVol);
				
        if(cCount<3)
          snd.PlayOneShot(snd_Count, g.sfxVol);
        else if(cCount==3) {
          snd.PlayOneShot(snd_Go, g.sfxVol);
          snd.PlayOneShot(snd_Gunshot, g.sfxVol);
        }

        if(cCount<4){
          lights[cCount-1].gameObject.SetActive(true);
          if(cCount>1){
            lights[cCount-2].gameObject.SetActive(false);
          }
        }
        yield return new WaitForSeconds(countTime);
      }
      die();
    }
    
    void die(){
      if (FlagGirl)
      	Destroy(FlagGirl.gameObject, 1f);
      
      Destroy(gameObject);
    }
		
    void FixedUpdate() {
      if (!isActive)
        return;

      // From step 3 on, the object slides 0.1 units per fixed step along its own -z; before that
      // it sinks until its local height is no longer above 0.
      if(cCount>=3)
        transform.Translate(0f, 0f, -.1f);
      else if(transform.localPosition.y>0)
        transform.Translate(0f, -0.1f, 0f);
    }
  }
}
