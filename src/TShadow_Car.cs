/*
 * Captures and decodes the pose of a car body and its four wheels. In Record mode each frame
 * writes the position and rotation of the body, FrontRight, BackRight, FrontLeft and BackLeft, in
 * that order. That makes 35 floats (140 bytes), which are Zlib-compressed and appended to
 * Data_List. Whenever Data_List holds frames, Update takes the oldest, decompresses it through the
 * same shared stream, decodes it into the *1 fields in the same order, and logs them. Awake must
 * run first, since it finds the wheel children by name and creates the stream, writer and reader.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zlib;

public class TShadow_Car : MonoBehaviour
{
    private float FRecord_Time0;
    private float FRecord_Time1 = 0.1f;
    private GameObject Body;
    private GameObject FrontRight;
    private GameObject BackRight;
    private GameObject FrontLeft;
    private GameObject BackLeft;
    private MemoryStream FMs;
    private BinaryWriter FBw;
    private BinaryReader FBr;
    public enum TMode
    {
        None,
        Play,
        Record,
    }
    public Int32 Id;
    /// <summary>
    /// Compressed frames in the 140-byte layout, oldest first. Each Update removes at most one.
    /// </summary>
    public List<Byte[]> Data_List = new List<Byte[]>();
    private Vector3 Body_Position0;
    private Vector3 FrontRight_Poistion0;
    private Vector3 BackRight_Poistion0;
    private Vector3 FrontLeft_Poistion0;
    private Vector3 BackLeft_Poistion0;
    /// <summary>
    /// Filled from the most recently decoded frame, one position and one rotation per part.
    /// </summary>
    private Vector3 Body_Position1;
    private Vector3 FrontRight_Poistion1;
    private Vector3 BackRight_Poistion1;
    private Vector3 FrontLeft_Poistion1;
    private Vector3 BackLeft_Poistion1;
    private Quaternion Body_Rotation0;
    private Quaternion FrontRight_Rotation0;
    private Quaternion BackRight_Rotation0;
    private Quaternion FrontLeft_Rotation0;
    private Quaternion BackLeft_Rotation0;
    private Quaternion Body_Rotation1;
    private Quaternion FrontRight_Rotation1;
    private Quaternion BackRight_Rotation1;
    private Quaternion FrontLeft_Rotation1;
    private Quaternion BackLeft_Rotation1;
    public TMode Mode;
	private void Awake ()
    {
        Body = this.gameObject;
        FrontRight = THelper.GetChild_GameObject(this.gameObject, "FrontRight", true);
        BackRight = THelper.GetChild_GameObject(this.gameObject, "BackRight", true);
        FrontLeft = THelper.GetChild_GameObject(this.gameObject, "FrontLeft", true);
        BackLeft = THelper.GetChild_GameObject(this.gameObject, "BackLeft", true);
        FMs = new MemoryStream();
        FBw = new BinaryWriter(FMs);
        FBr = new BinaryReader(FMs);
	}

    private void Start ()
    {
	
	}
	private void Update ()
    {
        if (Mode == TMode.Record)
        {
            FRecord_Time1 -= Time.deltaTime;
            if (FRecord_Time1 < 0f)
            {
                FRecord_Time1 = 0f;
            }
            // Clearing the stream also rewinds it, so each frame's record starts at byte 0.
            FMs.SetLength(0);
            Transform _body;
            // Index 0 falls to the default case, so the body is written first. This order must
            // match the read order below.
            for (int i = 0; i < 5; i++)
            {
                switch (i)
                {
                    case 1:
                        _body = FrontRight.transform;
                        break;
                    case 2:
                        _body = BackRight.transform;
                        break;
                    case 3:
                        _body = FrontLeft.transform;
                        break;
                    case 4:
                        _body = BackLeft.transform;
                        break;
                    default:
                        _body = Body.transform;
                        break;
                }
                FBw.Write(_body.position.x);
                FBw.Write(_body.position.y);
                FBw.Write(_body.position.z);
                FBw.Write(_body.rotation.x);
                FBw.Write(_body.rotation.y);
                FBw.Write(_body.rotation.z);
                FBw.Write(_body.rotation.w);
            }
            // In Record mode with an empty list, the frame just added is the one the block below
            // takes in the same Update.
            Data_List.Add(ZlibStream.CompressBuffer(FMs.ToArray()));
        }
        if (Data_List.Count > 0)
        {
            var _bytes = Data_List[0];
            Data_List.RemoveAt(0);
            // The stream is refilled with the decompressed bytes and rewound, so the reader starts
            // at the body's position.
            _bytes = ZlibStream.UncompressBuffer(_bytes);
            FMs.SetLength(0);
            FMs.Write(_bytes, 0, _bytes.Length);
            FMs.Seek(0, SeekOrigin.Begin);

            // BinaryReader throws EndOfStreamException when reading past the data, so each frame
            // must hold all five parts.
            Body_Position1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            Body_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            FrontRight_Poistion1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            FrontRight_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            BackRight_Poistion1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            BackRight_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            FrontLeft_Poistion1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            FrontLeft_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            BackLeft_Poistion1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            BackLeft_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
            Debug.Log(Body_Position1);
            Debug.Log(Body_Rotation1);
            Debug.Log(FrontRight_Poistion1);
            Debug.Log(FrontRight_Rotation1);
            Debug.Log(BackRight_Poistion1);
            Debug.Log(BackRight_Rotation1);
            Debug.Log(FrontLeft_Poistion1);
            Debug.Log(FrontLeft_Rotation1);
            Debug.Log(BackLeft_Poistion1);
            Debug.Log(BackLeft_Rotation1);
            
        }
	}
}
