/*
 * Flies a rocket and keeps its copies in step across clients. In Owner mode it moves the rocket
 * forward, raycasts for hits, and sends its pose and its end through TGame_Client. In Player mode
 * it replays the pose packets queued in Data_Queue by interpolating between them. Both modes share
 * one MemoryStream with a writer and a reader on it, and a pose packet is seven floats (position
 * x, y, z, then rotation x, y, z, w), 28 bytes. Show must run before each flight, since it sets
 * the mode and resets the per-flight state of a pooled rocket.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class TRocket_Item : MonoBehaviour
{    
    private GameObject FDamage_FX;
    private GameObject FRocket_FX;
    /// <summary>
    /// The prefabs are static, so they load from Resources once and all rockets share them.
    /// FDamage_FX and FRocket_FX are this rocket's own instances, made on first use and reused
    /// after that.
    /// </summary>
    private static GameObject Damage_FX_prefab;
    private static GameObject Rocket_FX_Prefab;
    private TMode FMode;
    /// <summary>
    /// One stream serves both writing and reading. SetLength(0) before each use also moves its
    /// position back to 0, so each packet is written or read from byte 0.
    /// </summary>
    private MemoryStream FMs;
    private BinaryWriter FBw;
    private BinaryReader FBr;
    /// <summary>
    /// Seconds left until the next pose packet in Owner mode. It starts at 0, so the first frame
    /// sends at once.
    /// </summary>
    private float FRecord_Time1;
    /// <summary>
    /// Length of the current Player-mode segment and the time left in it. FPlay_Time1 can go
    /// negative, and that overshoot is carried into the next segment.
    /// </summary>
    private float FPlay_Time0;
    private float FPlay_Time1;
    private Vector3 Body_Position0;
    private Vector3 Body_Position1;
    private Quaternion Body_Rotation0;
    private Quaternion Body_Rotation1;
    /// <summary>
    /// Stays 0 while flying. A value of 1 shows the damage effect and 2 the rocket effect once
    /// Player replay has drained, the same codes the owner sends with Rock_Disappear.
    /// </summary>
    private int Rock_Disappear_State;
    private float FLife_Time = 3f;
    /// <summary>
    /// Pose packets for a Player-mode rocket, oldest first, each in the 28-byte layout Update
    /// writes.
    /// </summary>
    public Queue<byte[]> Data_Queue = new Queue<byte[]>();
    private void Start()
    {
    }
    public TMode Mode
    {
        get { return FMode; }
        set { FMode = value; }
    }
    private void Awake()
    {
        FMs = new MemoryStream();
        FBw = new BinaryWriter(FMs);
        FBr = new BinaryReader(FMs);
    }
    /// <summary>
    /// Shows the hit effect at the rocket's position and hides the rocket. The effect is parented
    /// to the rocket's parent, not to the rocket, so it stays visible after the rocket is
    /// deactivated. LeanTween hides it 3 seconds later.
    /// </summary>
    public void Display_Damage_FX()
    {
        if (Damage_FX_prefab == null)
        {
            Damage_FX_prefab = Resources.Load<GameObject>("FX/Damage_FX");
        }
        if (FDamage_FX == null)
        {
            FDamage_FX = Instantiate(Damage_FX_prefab);
            FDamage_FX.transform.SetParent(this.transform.parent);
        }
        FDamage_FX.gameObject.SetActive(true);
        FDamage_FX.transform.position = this.transform.position;
        LeanTween.delayedCall(3f, () => { FDamage_FX.gameObject.SetActive(false); });
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// Works like Display_Damage_FX with the Rocket_FX effect. Update uses it when the flight time
    /// runs out.
    /// </summary>
    public void Display_Rocket_FX()
    {
        if (Rocket_FX_Prefab == null)
        {
            Rocket_FX_Prefab = Resources.Load<GameObject>("FX/Rocket_FX");
        }
        if (FRocket_FX == null)
        {
            FRocket_FX = Instantiate(Rocket_FX_Prefab);
            FRocket_FX.transform.SetParent(this.transform.parent);
        }
        FRocket_FX.gameObject.SetActive(true);
        FRocket_FX.transform.position = this.transform.position;
        LeanTween.delayedCall(3f, () => { FRocket_FX.gameObject.SetActive(false); });
        this.gameObject.SetActive(false);
    }
    /// <summary>
    /// Reports the hit to TGame_Manger by what was struck. Component types are tested in a fixed
    /// order and the first match wins, so an object with both TEnemy_Point and TCoin_Point counts
    /// as an enemy. Anything else is ignored here, yet Update still ends the flight.
    /// </summary>
    private void OnRocket_Item(RaycastHit hit)
    {
        TEnemy_Point enemy_point = hit.transform.GetComponent<TEnemy_Point>();
        if (enemy_point != null)
        {
            TGame_Manger.Instance.Rocket_To_Enemy(this, enemy_point);
            return;
        }
        TCoin_Point coin_point = hit.transform.GetComponent<TCoin_Point>();
        if (coin_point != null)
        {
            TGame_Manger.Instance.Rocket_To_Coin(this, coin_point);
            return;
        }
        TOil_Point oil_point = hit.transform.GetComponent<TOil_Point>();
        if (oil_point != null)
        {
            TGame_Manger.Instance.Rocket_To_Oil(this, oil_point);
            return;
        }
        TLife_Point life_point = hit.transform.GetComponent<TLife_Point>();
        if (life_point != null)
        {
            TGame_Manger.Instance.Rocket_To_Life(this, life_point);
            return;
        }
        TSplotch_Item splotch_item = hit.transform.GetComponent<TSplotch_Item>();
        if (splotch_item != null)
        {
            TGame_Manger.Instance.Rocket_To_Splotch(this, splotch_item);
            return;
        }
        TFlag_Point flag_point = hit.transform.GetComponent<TFlag_Point>();
        if (flag_point)
        {
            TGame_Manger.Instance.Rocket_To_Flag(this, flag_point);
            return;
        }
        TMine_Item mine_item = hit.transform.GetComponent<TMine_Item>();
        if (mine_item)
        {
            TGame_Manger.Instance.Rocket_To_Mine(this, mine_item);
            return;
        }
        TUserCar user_car = hit.transform.GetComponent<TUserCar>();
        if (user_car)
        {
            // Random.Range with ints excludes its upper bound, so the last argument is 100 to 199.
            TGame_Manger.Instance.Req_Car_Collider(user_car.Id, this.transform.forward.normalized, 1000f, UnityEngine.Random.Range(100, 200));
        }
    }
    private void Update()
    {
        if (FMode == TMode.Owner)
        {
            // Lerp with t = deltaTime from p toward p + forward*45 lands at p +
            // forward*45*deltaTime, a speed of 45 units per second. A 0.02 s frame moves 0.9
            // units.
            this.transform.position = Vector3.Lerp(this.transform.position, this.transform.position + this.transform.forward * 45.0f, Time.deltaTime);
            // 0 keeps flying, 1 means the ray hit something, and 2 means the flight time ran out.
            int mode = 0;
            RaycastHit hit;
            Vector3 forward = this.transform.forward;
            Debug.DrawRay(this.transform.position, forward, Color.red, 5.0f);
            if (Physics.Raycast(this.transform.position, forward, out hit, 5.0f))
            {
                OnRocket_Item(hit);
                mode = 1;
            }
            if (mode == 0)
            {
                // Clamping to exactly 0 lets the equality test catch expiry. For example, 0.01
                // left minus a 0.02 frame clamps to 0 and sets mode 2.
                FLife_Time -= Time.deltaTime;
                if (FLife_Time < 0f)
                {
                    FLife_Time = 0f;
                }
                if (FLife_Time == 0f)
                {
                    mode = 2;
                }
            }
            FRecord_Time1 -= Time.deltaTime;
            if (FRecord_Time1 < 0f)
            {
                FRecord_Time1 = 0f;
            }
            // A pose is also forced when the flight ends, so the last pose sent is where the
            // rocket stopped, and it goes out before the Rock_Disappear packet.
            if (FRecord_Time1 == 0f || mode != 0)
            {
                FRecord_Time1 = Record_Time;
                FMs.SetLength(0);
                FBw.Write(this.transform.position.x);
                FBw.Write(this.transform.position.y);
                FBw.Write(this.transform.position.z);
                FBw.Write(this.transform.rotation.x);
                FBw.Write(this.transform.rotation.y);
                FBw.Write(this.transform.rotation.z);
                FBw.Write(this.transform.rotation.w);
                TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Rock_Move, 0, this.name, FMs.ToArray());
            }
            if (mode != 0)
            {
                if (mode == 1)
                {
                    Display_Damage_FX();
                }
                if (mode == 2)
                {
                    Display_Rocket_FX();
                }
                FMs.SetLength(0);
                // The end packet carries only the mode, as a 4-byte int.
                FBw.Write((int)mode);
                TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Rock_Disappear, 0, this.name, FMs.ToArray());
                TGame_Manger.Instance.PlaySound(TGame_Manger.Instance.Trigger_Rocket_AudioClip);
            }
        }
        if (Mode == TMode.Player)
        {
            // timeCounter is the fraction of the segment done, 1 - left/length, and is forced to 1
            // once nothing is left. With a length of 0.2 and 0.05 left, it is 0.75.
            float timeCounter;
            if (FPlay_Time1 > 0f)
            {
                FPlay_Time1 -= Time.deltaTime;
                if (FPlay_Time1 <= 0f)
                {
                    timeCounter = 1f;
                }
                else
                {
                    timeCounter = 1f - FPlay_Time1 / FPlay_Time0;
                }
                this.transform.position = Vector3.Lerp(Body_Position0, Body_Position1, timeCounter);
                this.transform.rotation = Quaternion.Lerp(Body_Rotation0, Body_Rotation1, timeCounter);
            }
            // A new segment starts only when the current one is done, and it starts from the pose
            // now shown, so a new target does not make the rocket jump.
            if (FPlay_Time1 <= 0f && Data_Queue.Count > 0)
            {
                do
                {
                    Body_Position0 = this.transform.position;
                    Body_Rotation0 = this.transform.rotation;
                    var data = Data_Queue.Dequeue();
                    FMs.SetLength(0);
                    FMs.Write(data, 0, data.Length);
                    data = null;
                    FMs.Seek(0, SeekOrigin.Begin);
                    Body_Position1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
                    Body_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
                    // The last queued packet gets Record_Time * 1.25 (0.25 s at 0.2), a bit longer
                    // than the send interval. When more packets wait, the length is Record_Time
                    // times Mathfx.easeOutCirc between 0.1 and 1 at 1/count.
                    if (Data_Queue.Count == 0)
                    {
                        FPlay_Time0 = Record_Time * 1.25f;
                    }
                    else {
                        FPlay_Time0 = Record_Time * Mathfx.easeOutCirc(0.1f, 1f, 1f / Data_Queue.Count);
                    }
                    // Adding keeps the overshoot. For example, 0.05 s past the end plus a new 0.25
                    // s segment leaves 0.2, so the segment is already 20% done and the pose is
                    // applied below at once.
                    FPlay_Time1 += FPlay_Time0;
                    if (FPlay_Time1 < FPlay_Time0)
                    {
                        if (FPlay_Time1 <= 0f)
                        {
                            timeCounter = 1f;
                        }
                        else
                        {
                            timeCounter = 1f - FPlay_Time1 / FPlay_Time0;
                        }
                        this.transform.position = Vector3.Lerp(Body_Position0, Body_Position1, timeCounter);
                        this.transform.rotation = Quaternion.Lerp(Body_Rotation0, Body_Rotation1, timeCounter);
                    }
                }
                while (!(FPlay_Time1 >= 0 || Data_Queue.Count == 0));
            }
            // The end effect waits until every queued pose has played, so the rocket reaches its
            // last position first.
            if (Data_Queue.Count == 0 && FPlay_Time1 <= 0f && Rock_Disappear_State != 0)
            {
                if (Rock_Disappear_State == 1)
                {
                    Display_Damage_FX();
                }
                if (Rock_Disappear_State == 2)
                {
                    Display_Rocket_FX();
                }
            }
        }
    }
    /// <summary>
    /// Readies a pooled rocket for a new flight. The interpolation start is set to the given pose,
    /// so the first Player segment begins there.
    /// </summary>
    public void Show(TMode _mode, string _id, Vector3 _vec, Quaternion _rot)
    {
        FMode = _mode;
        Data_Queue.Clear();
        FLife_Time = 3f;
        this.name = _id;
        this.transform.position = _vec;
        this.transform.rotation = _rot;
        this.gameObject.SetActive(true);
        Body_Position0 = this.transform.position;
        Body_Rotation0 = this.transform.rotation;
        Rock_Disappear_State = 0;
    }
    /// <summary>
    /// Shared by all rockets as both the Owner send interval and the base length of a Player
    /// segment.
    /// </summary>
    public static float Record_Time = 0.2f;
    public enum TMode
    {
        None,
        Player,
        Owner,
    }
}
