/*
 * A 21-byte datagram holding one player's state: id, tile X and Y, experience, three shot enemy
 * ids, the last generated enemy id and a flag byte. The byte-array constructor parses this layout,
 * and Serialize writes the same layout back.
 */
using UnityEngine;
using System;

class Message {
    public uint[] ShotEnemyIds = new uint[3];
    public byte PlayerId;
    public byte X;
    public byte Y;
    public byte Experience;
	public uint LastGeneratedEnemyId;
    public bool IsShooting;
    public bool LooksUp;
    public bool LooksDown;
    public bool LooksLeft;
    public bool LooksRight;
    public bool IsMoving;

    /// <summary>
    /// False after the parameterless constructor or a wrong-length datagram; in that case every
    /// field keeps its default.
    /// </summary>
    public readonly bool WellFormed;

    public Message() { }

    public Message(byte[] datagram)
    {
        // Four single bytes plus four 4-byte ids make 20 bytes, and the flag byte makes 21.
        if (datagram.Length != 20 + 1)
        {
            // This datagram didn't have the expected length.
            return;
        }

        PlayerId = datagram[0];
        X = datagram[1];
        Y = datagram[2];
        Experience = datagram[3];
        // BitConverter uses the machine's byte order, so sender and receiver must share endianness
        // for these ids to match.
        ShotEnemyIds[0] = BitConverter.ToUInt32(datagram, 4);
        ShotEnemyIds[1] = BitConverter.ToUInt32(datagram, 8);
        ShotEnemyIds[2] = BitConverter.ToUInt32(datagram, 12);
        LastGeneratedEnemyId = BitConverter.ToUInt32(datagram, 16);

        // Flag bits 0–5 are shooting, up, down, left, right and moving; bits 6 and 7 are ignored.
        IsShooting = (datagram[20] & (1 << 0)) != 0;
        LooksUp = (datagram[20] & (1 << 1)) != 0;
        LooksDown = (datagram[20] & (1 << 2)) != 0;
        LooksLeft = (datagram[20] & (1 << 3)) != 0;
        LooksRight = (datagram[20] & (1 << 4)) != 0;
        IsMoving = (datagram[20] & (1 << 5)) != 0;

        WellFormed = true;
    }

    public byte[] Serialize()
    {
        byte state = 0;
        if (IsShooting) state |= 1 << 0;
        if (LooksUp) state |= 1 << 1;
        if (LooksDown) state |= 1 << 2;
        if (LooksLeft) state |= 1 << 3;
        if (LooksRight) state |= 1 << 4;
        if (IsMoving) state |= 1 << 5;

        byte[] e0 = BitConverter.GetBytes(ShotEnemyIds[0]);
        byte[] e1 = BitConverter.GetBytes(ShotEnemyIds[1]);
        byte[] e2 = BitConverter.GetBytes(ShotEnemyIds[2]);
        byte[] c = BitConverter.GetBytes(LastGeneratedEnemyId);

        // Offsets: 0 is the id, 1–2 are X and Y, 3 is experience, 4–15 are the shot ids, 16–19 are
        // the last generated id, and 20 holds the flags.
        return new byte[] { PlayerId, X, Y, Experience, 
			e0[0], e0[1], e0[2], e0[3], 
			e1[0], e1[1], e1[2], e1[3], 
			e2[0], e2[1], e2[2], e2[3],
			c[0], c[1], c[2], c[3],
            state  
        };
    }

    /// <summary>
    /// Returns the first index whose threshold is above Experience: below LevelExperience[0] gives
    /// 0, and meeting all seven thresholds gives 7. Because Experience is a byte, values above 255
    /// cannot be represented.
    /// </summary>
    public int Level
    {
        get
        {
            for (int i = 0; i < 7; i++)
            {
                if (Experience < GameData.LevelExperience[i])
                    return i;
            }
            return 7;
        }
    }
}
