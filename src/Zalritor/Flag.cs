using UnityEngine;

namespace Zalritor{
public class Flag : MonoBehaviour
{

    public TeamName teamName;
    [HideInInspector]
    public string teamNameTxt;
    GameObject homeBase;
    [HideInInspector]
    public PlayerEntity ownerCar;  // the current owner of this Flag
    private Game g;
    [HideInInspector]
    public Transform tf;
    private Transform startTrans;
    private GameObject winTransObj;
    private Transform winTrans;
    [HideInInspector]
    public bool attachedToBase = false;
    [HideInInspector]
    public bool attachedToCar = false;  // attached to whatever car is carrying it                                            

    Cloth cloth;
    Material clothMaterial;
    float tearFactor;
    GameObject trailFX;

    public float grabScaleCoef = 0.5f;
    float cUpForGrabs = 0f;             // cooldown until flag up for grabs if fumbled (by enemy tank)
    bool hideTrailWhileGrabbed = true;  // set to false if you want the trail to show while grabbed

    void Awake()
    {
        g = Game.s;
        tf = transform;
        teamNameTxt = teamName.ToString().ToLower();
        startTrans = tf.Copy();

        winTransObj = GameObject.Find(gameObject.name+"-winpos");
        if(winTransObj) {
            winTrans = winTransObj.transform.Copy();
            Destroy(winTransObj); // prevent extra cloth during multiple runs tryout
        }

        cloth = tf.GetComponentInChildren<Cloth>();
        clothMaterial = cloth.GetComponent<Renderer>().material;

        if(tf.Find("Trail") != null)
            trailFX = tf.Find("Trail").gameObject;

        // set the root as the base. Make sure the root has the Base component
        homeBase = tf.root.gameObject;
        // attach to off-screen base by default until client get a playerNumber pos (playerNum 0, 1)
        attachTo(homeBase);
    }
    // after client obtains playerNumber, call this to assign the flag to an actual position
    public void updateStartPos()
    {
        startTrans.position = tf.position;
    }

    void FixedUpdate()
    {// Carrier troll could be stealthing .. so the owner is not up-for-grabs afte a while
      if(ownerCar != null && !this.GetComponent<Collider>().enabled)
      {
          cUpForGrabs += Time.deltaTime;
          if(cUpForGrabs > 120f) // 2 minutes(120)
          {
            GetComponent<Collider>().enabled = true;
            if(g.client != null && ownerCar.player.enemyTeamName == g.client.enemyTeamName)
              g.inform(ownerCar.player.enemyTeamName+" Flag is Up-For-Grabs!");
          }
      }
    }

    void LateUpdate()
    {
        if(Game.arenaMode != ArenaMode.CaptureTheFlag) return;

        if(ownerCar)
        {
            tf.position = ownerCar.tf.position;
            tf.rotation = ownerCar.tf.rotation;
            tf.Translate( ownerCar.flagPos );
            if(ownerCar.player.isClient && CarCam.viewModeCockpit) tf.Translate(0f,10f,0f);
        }
        // NOTE: This is INCREDIBLY important for multiplayer since one of the
        //       Players is likely to leave the room while carrying a flag
        else if(attachedToCar){
            print("Flag Carrier has left the room! .. drop()");
            drop();
        }
    }

    public void attachTo(PlayerEntity car)
    {
        print(teamNameTxt+" FLAG: attachTo:" + car.player.nickname);
        if(attachedToCar) drop();
        ownerCar = car;
        attachedToCar = true;
        attachedToBase = false;
        cUpForGrabs = 0f;
        GetComponent<Collider>().enabled = false; // disable collider while being held

        tf.localScale = startTrans.localScale*grabScaleCoef;

        if(car.player.isClient) // show with some transparency
        {
            clothMaterial.color = new Color(clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 0.2f);
            if(hideTrailWhileGrabbed) trailFX.SetActive(false);
        }
        else
        {
            clothMaterial.color = new Color(clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 1f);
            if(hideTrailWhileGrabbed) trailFX.SetActive(true);
        }
    }
    public void attachTo(GameObject _base)
    {
        if(attachedToCar) drop();
        if(hideTrailWhileGrabbed) trailFX.SetActive(true);
        clothMaterial.color = new Color(clothMaterial.color.r, clothMaterial.color.g, clothMaterial.color.b, 1f);
        attachedToBase = true;
        // set back to start pos
        tf.position = startTrans.position;
        tf.rotation = startTrans.rotation;
        tf.localScale = startTrans.localScale;
        GetComponent<Collider>().enabled = true;  // enable collider after released from behind vehicle
    }
    public void drop()
    {
        if(ownerCar != null)
        {
            // inform special client values of this unsetting
            ownerCar.flagAttached = null;
            if(!Game.isSinglePlayer && ownerCar.player.isClient)
            {
                print("I am the owner of this dropped flag, so i take responsibility to inform the new room props");
                ownerCar.player.netPlayer.updateRoomPropFlagOwner(teamNameTxt, null);
            }
            ownerCar = null;
        }
        attachedToCar = false;
        attachTo(homeBase);
    }

}
}
