// A car's network front, sending the race and car-seat RPCs of mgNetPlayer (done locally in single player).
using UnityEngine;

namespace Zalritor {
    public class NetCar : MonoBehaviour {
        [HideInInspector] public mgNetPlayer netPlayer;   // the owner's, on a player's own car; null on a vacant scene car
        [HideInInspector] public int drivingCarID;        // netID of the car being driven, 0 when none

        Game g { get { return Game.s; } }

        void Awake() {
            netPlayer = GetComponent<mgNetPlayer>();
        }

        PhotonView clientView {
            get { return g.client.netPlayer.photonView; }
        }

        // free roam and single player start here; otherwise the host tells everyone
        public void startRace() {
            if (Game.isSinglePlayer || Game.chosenPhase == Game.kPhaseFreeRoam) {
                GameManagerRace.s.StartRace();
            } else {
                clientView.RPC("RPCstartRace", PhotonTargets.All);
            }
        }

        // the client crossed the finish line: the master hands out the rank
        public void rankWon() {
            sendRankWon(g.client.photonID);
        }

        public void rankWonBot(int photonID) {
            sendRankWon(photonID);
        }

        void sendRankWon(int photonID) {
            if (Game.isSinglePlayer) {
                mgCar car = GetComponentInChildren<mgCar>();
                Game.rankCount++;
                car.rankWon = Game.rankCount;
                car.rankWonElapsedTime = g.elapsedTime;
                return;
            }
            clientView.RPC("RPCrankWon", PhotonTargets.MasterClient, photonID.ToString(), g.elapsedTime);
        }

        public void enterCar(mgCar car) {
            drivingCarID = car.netID;
            if (Game.isSinglePlayer) return;
            g.gameManager.setMyCustomProp("car.netcar.drivingCarID", drivingCarID.ToString());
            clientView.RPC("RPCenterCar", PhotonTargets.MasterClient, car.netID, g.client.photonID);
        }

        public void exitCar(mgCar car) {
            drivingCarID = 0;
            if (Game.isSinglePlayer) return;
            g.gameManager.setMyCustomProp("car.netcar.drivingCarID", "0");
            clientView.RPC("RPCexitCar", PhotonTargets.MasterClient, car.netID, g.client.photonID);
        }
    }
}
