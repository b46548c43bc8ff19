/*
 * Lets two arrow buttons step through the car prefabs in a fixed display order, show a preview of
 * the current car in the garage, and decide whether it is locked by rank or level. The position,
 * chosen number, lock flags and preview car are static, so both arrows and the Go button share
 * them. Start restores the saved choice and builds the preview once. Each click moves the
 * position, rebuilds the preview and recomputes the locks, and only unlocked choices reach Game.
 */
using UnityEngine;
using Zalritor;

class btn_garage_Arrow2 : MonoBehaviour
{

    /// <summary>
    /// Added to the position on each click, so opposite signs on the two arrows step backward or
    /// forward.
    /// </summary>
    public int arrowDir = 1;
    public static bool curChoiceLocked=false;
    public static bool curChoiceLockedRank=false;
    public static int curChosenNum=1;

    private static int arrayNum = 1;
    private static GameObject uniqueCarpos;
    Game g;
    public Texture btnTexture;
    public Texture btnTextureOV;
    public Texture[] statsTextures;

    public Renderer statsRenderer;

    private int totalTypes;

    private Transform carpos;
    private GameObject[] cars;
    public static GameObject garageCar;

    /// <summary>
    /// Maps 1-based display positions to 1-based car numbers, and its length must equal the number
    /// of car prefabs.
    /// </summary>
    public int[] arrayOrder = new int[] { 9, 5, 3, 7, 1, 10, 11, 2, 8, 6, 4 };

    void Start()
    {
        cars = GameData.s.settings.carPrefabs;

        curChosenNum = 1;

        if (arrayOrder.Length == 0)
        {
            arrayOrder = new int[cars.Length];
            for (int i = 0; i < cars.Length; i++)
            {
                arrayOrder[i] = i + 1;
            }
        }

        totalTypes = arrayOrder.Length;

        if (totalTypes != cars.Length)
        {
            Debug.LogError("ERROR: totalTypes!=arrayOrder.Length!");
        }

        // A stored choice of 0 or less keeps the default of 1, and one above the prefab count is
        // reset to 1.
        if (PlayerPrefs.GetInt("CarChoiceNum", 0) > 0)
        {
            curChosenNum = PlayerPrefs.GetInt("CarChoiceNum");

            if (curChosenNum > cars.Length)
            {
                curChosenNum = 1;
                print("RESETING curChosenNum to 1");
            }
          
        }

        arrayNum = 1;

        // Finds where the chosen car sits in the display order. With the default order, a saved 7
        // is at index 3, so the position is 4. If the car is not in the order, the position stays
        // 1.
        for (int i = 0; i < arrayOrder.Length; i++)
        {
            if (arrayOrder[i] == curChosenNum)
            {
                arrayNum = (i + 1);
                break;
            }
        }

        curChoiceLocked = false;

        checkIfLocked();

        GetComponent<Renderer>().material.mainTexture = btnTexture;

        g = Game.s;

        carpos = GameObject.Find("carpos").transform;

        // The preview is static, so only the first arrow to start builds it.
        if (!garageCar)
        {
            createGarageCar();
        }

        g.setChosenCarNum(curChosenNum);
    }

    void setPos()
    {

        // Moves the preview onto a scene object named carpos plus the car's type number when one
        // exists, and otherwise leaves it at the shared carpos.
        if (GameObject.Find("carpos" + garageCar.GetComponent<PlayerEntity>().typeNum))
        {

            uniqueCarpos = GameObject.Find("carpos" + garageCar.GetComponent<PlayerEntity>().typeNum);

            if (uniqueCarpos != null)
            {
                garageCar.transform.position = uniqueCarpos.transform.position;
                garageCar.transform.rotation = uniqueCarpos.transform.rotation;
            }
        }
    }

    void OnMouseUp()
    {

        arrayNum += (arrowDir);

        // Wraps at both ends. With 11 entries, stepping back from 1 gives 11, so arrayOrder[10] =
        // 4 becomes the choice.
        if (arrayNum < 1)
        {
            arrayNum = totalTypes;
        }
        else if (arrayNum > totalTypes)
        {
            arrayNum = 1;
        }

        curChosenNum = arrayOrder[arrayNum - 1];

        Destroy(garageCar);

        createGarageCar();

        checkIfLocked();
        // A locked pick stays on screen, but Game keeps the last unlocked number.
        if (!curChoiceLocked)
        {
            g.setChosenCarNum(curChosenNum);
        }
    }

    private void checkIfLocked()
    {
        curChoiceLockedRank = false;
        curChoiceLocked = false;

        if (GameData.s.settings.reqRankCars != null && GameData.s.settings.reqRankCars[curChosenNum - 1] > 0)
        {
            // Locks when the rank is 0 or numerically above the required rank, for example a rank
            // of 8 against a required 5.
            if (Game.curRank == 0 || Game.curRank > GameData.s.settings.reqRankCars[curChosenNum - 1])
            {
                curChoiceLockedRank = true;
                curChoiceLocked = true;
            }
        }

        if (Game.curPlayerLevel < GameData.s.settings.reqLevelCars[curChosenNum - 1])
        {
            curChoiceLocked = true;
        }

        // The value 999999 locks the car at every level, and the Go button shows it as "Coming
        // Soon!".
        if (GameData.s.settings.reqLevelCars != null && GameData.s.settings.reqLevelCars[curChosenNum - 1] == 999999)
        {
            curChoiceLocked = true;
        }

        // A login equal to this literal clears both locks.
        if (Game.login == "zalritor")
        {
            curChoiceLocked = false;
            curChoiceLockedRank = false;
        }

        Zalritor.Game.curChoiceLocked = curChoiceLocked;
    }

    private void createGarageCar()
    {
        garageCar = Instantiate(cars[curChosenNum - 1], carpos.position, carpos.localRotation);

        if (garageCar.GetComponent<PlayerEntity>())
        {
            garageCar.GetComponent<PlayerEntity>().init();
            garageCar.GetComponent<PlayerEntity>().insertPlayer(garageCar.AddComponent<Player>());
        }

        setPos();
    }

    void OnMouseEnter()
    {
        GetComponent<Renderer>().material.mainTexture = btnTextureOV;
    }

    void OnMouseExit()
    {
        GetComponent<Renderer>().material.mainTexture = btnTexture;
    }

    void OnDestroy()
    {
        curChoiceLocked = false;
    }
}
