/*
 * Spawns one vehicle for each scene object named SpawnCar1, SpawnCar2 and so on, stopping at the
 * first missing number. It uses the jet prefab when the spawn's TypeTag reads "jet", stores each
 * vehicle in cars at index netID-1 and gives it its own copy of the spawn pose. A coroutine then
 * checks the cars every three seconds. insertPlayer and exitPlayer handle enter and leave requests
 * by view ID: a request from the local client returns true at once, while a remote request looks
 * up the player and the car and switches the player's CharacterController. Damage is scaled by
 * armour, then applied and reported to Game.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor {

public class CarManager : MonoBehaviour {
    /// <summary>
    /// Index 0 is used for ordinary spawns and index 1 for spawns tagged jet, so a jet spawn needs
    /// at least two prefabs.
    /// </summary>
    public GameObject[] carPrefabs;
    public PlayerEntity[] cars;
    /// <summary>
    /// Names the next spawn point to look up; after Start it is one past the last net ID given out.
    /// </summary>
    public int cCarNetID;

    Game g;

    void Awake () {
        g = Game.s;
    }

    void Start () {
        if (this.carPrefabs.Length > 0){
            // The array is sized by the count of SpawnCar-tagged objects, while the loop below
            // walks names, so the numbered names must not outnumber the tagged objects.
            cars = new PlayerEntity[ GameObject.FindGameObjectsWithTag("SpawnCar").Length ];

            cCarNetID = 1;
            while (GameObject.Find("SpawnCar" + cCarNetID) != null) {
                GameObject spawnCarGO = GameObject.Find("SpawnCar" + cCarNetID);

                var carType = 0;
                // Every numbered spawn object must carry a TypeTag, since its ttag is read without
                // a null check.
                if (spawnCarGO.GetComponent<TypeTag>().ttag == "jet"){
                    carType = 1;
                }

                // spawn 1 car per SpawnCar:
                GameObject gcar = Instantiate(carPrefabs[carType], spawnCarGO.transform.position, spawnCarGO.transform.rotation);
                gcar.GetComponent<PlayerEntity>().netID = cCarNetID;

                // A new empty GameObject holds the spawn pose as it is at this moment, apart from
                // the spawn marker itself.
                Transform carNewSpawnTF = new GameObject().transform;
                carNewSpawnTF.position = spawnCarGO.transform.position;
                carNewSpawnTF.rotation = spawnCarGO.transform.rotation;
                gcar.GetComponent<PlayerEntity>().spawnTF = carNewSpawnTF;

                // For example, SpawnCar1 goes to cars[0] and SpawnCar3 to cars[2].
                cars[cCarNetID-1] = gcar.GetComponent<PlayerEntity>();
                this.cCarNetID++;
            }
        }

        StartCoroutine(this.carJanitor());
    }


    /// <summary>
    /// Runs while the array has entries and re-checks that only once per pass, every three seconds;
    /// it targets cars with no player that are not flagged isPickUp.
    /// </summary>
    private IEnumerator carJanitor () {
        while (this.cars.Length > 0) {
            foreach (PlayerEntity c in this.cars){
                if ((c.player == null) && (!c.isPickUp)){
                    // eject this player because he is null:
                    this.exitPlayer(c.netID, 0);
                }
            }
            yield return new WaitForSeconds(3.0f);
        }
    }

    /// <summary>
    /// Does nothing when no car is vacant. For a player at the origin facing +z, the car is moved
    /// to (0, 30, 30).
    /// </summary>
    public void spawnCarNearPlayer (Player _player) {
        PlayerEntity pcar = this.getAvailableCar();
        if (pcar != null) {
            pcar.tf.position = _player.tf.position + _player.tf.forward*30.0f + Vector3.up*30.0f;
        }
    }

    // a search system to find which car in the car array is available:
    public PlayerEntity getAvailableCar () {
        // Returns the first match in array order. isPickUp is the flag insertPlayer requires
        // before letting a player in, and exitPlayer requires it to be false.
        foreach (PlayerEntity carX in this.cars){
            if ((carX.player == null) && (carX.isPickUp)){
                return carX;
            }
        }
        return null;
    }


    public void causeDamage (PlayerEntity _damagedCar, float _dmg) {
        // For example, 40 damage with armorCoef 0.5 applies 20, and a scaled 20.7 is reported to
        // informDmg as 20.
        _dmg *= _damagedCar.armorCoef;
        _damagedCar.addHealth(_dmg, PlayerEntity.InjuryCause.None);
        // additional server action:
        // damage statistics to other players...
        g.informDmg(Mathf.FloorToInt(_dmg), _damagedCar.tf.position, _damagedCar.rb.velocity);
    }


    #region Default GameHandler likes the following methods:

    public bool insertPlayer (int _carNetID, int _viewID) {
        // The local-client branch changes no state here; only remote requests touch the car.
        if ((g.client != null) && (_viewID == g.client.photonID)) {
            // action by client:
            // (client acts normally and not as a remote client)
            return true;
        }
        else {
            Player _player = g.getPlayerWithPhotonID(_viewID);
            // action by a remote client:
            PlayerEntity _car = this.getCarByNetID(_carNetID);
            if ((_car != null) && (_car.isPickUp)) {
                _car.insertPlayer(_player);
                // Stays off until startDelayedColliderEnable turns it back on after an exit.
                _player.tf.GetComponent<CharacterController>().enabled = false;
                return true;
            } else {
                if (_car == null){
                    print("WARNING!  Player: " + _viewID + " cannot enter car because the _carNetID:" + _carNetID + " cannot be found!  (ABORT)");
                } else if (!_car.isPickUp) {
                    print("Player: " + _viewID + " cannot enter car because it is already occupied!  (ABORT)");
                }
            }
        }

        return false;
    }

    public bool exitPlayer (int _netID, int _viewID) {
        // The reverse of insertPlayer: a remote exit needs a car whose isPickUp is false.
        if ((g.client != null) && (_viewID == g.client.photonID)) {
            // action by client:
            // (client acts normally and not as a remote client)
            return true;
        }
        else {
            Player _player = g.getPlayerWithPhotonID(_viewID);
            // action by a remote client:
            mgCar _car = this.getCarByNetID(_netID);
            if ((_car != null) && (!_car.isPickUp)) {
                print("Exiting player: " + _viewID + " from Car: " + _netID);
                _car.ejectPlayer();
                // The controller comes back four seconds later, not at once.
                this.StartCoroutine(this.startDelayedColliderEnable(_player));
                return true;
            } else {
                if (_car == null){
                    print("WARNING!  Player: " + _viewID + " cannot exit car because the _carNetID:" + _netID + " cannot be found!  (ABORT)");
                } else if (_car.isPickUp) {
                    print("Player: " + _viewID + " cannot exit car because it is already Vacant!  (ABORT)");
                }
            }
        }

        return false;

    }

    private IEnumerator startDelayedColliderEnable (Player _player) {
        yield return new WaitForSeconds( 4.0f );
        // If the player has got back into a car within the four seconds, the controller stays off.
        if ((_player != null) && (_player.tf.GetComponent<CharacterController>() != null) && (!_player.isInCar)) {
            _player.tf.GetComponent<CharacterController>().enabled = true;
        }
    }

    #endregion

    // internally used:
    private mgCar getCarByNetID (int _carNetID) {
        // Every entry is cast to mgCar, so every entry must be one, and an entry matches when its
        // netID equals the id given.
        foreach (PlayerEntity _carX in this.cars) {
            mgCar _car = (mgCar)_carX;
            if (_car.netID == _carNetID){
                return _car;
            }
        }
        return null;
    }


}
}
