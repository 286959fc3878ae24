using System;
using System.Globalization;
using System.Diagnostics;

using LannoNex.Diagnostics;
using Valnenix.CLM.SharedTypes;
using PowerControlsAgent = Valnenix.CLM.SharedTypes.PowerControlsAgents.PowerControlsAgent;

namespace Valnenix.CLM.CLS
{
  public class Agent
  {
    /// <summary>
    /// Normalised 13-character upper-case id; assigned only when the input length is 13 or 14.
    /// </summary>
    private string productId;

    #region Constructors
    /// <summary>
    /// Reports through isValid whether the id passed the length, prefix and check-character tests;
    /// agentLetters must hold at least two characters.
    /// </summary>
    public Agent( string licensedAgent, string agentLetters, out bool isValid )
    {
      string methodName = @"Agent::Agent";
      Logger.MethodStart( methodName, new object[] { licensedAgent } );

      // The prefix letters are stored before the length check, so they are set even when
      // validation fails early.
      LETTER_1 = agentLetters[ 0 ];
      LETTER_2 = agentLetters[ 1 ];

      isValid = false;
      // Any other length returns with isValid false and productId never assigned.
      if ( 14 != licensedAgent.Length && 13 != licensedAgent.Length )
      {
        Logger.Write( "invalid product id string", TraceLevel.Error );
        Logger.MethodEnd( methodName );
        return;
      }

      if ( 13 == licensedAgent.Length )
      {
        productId = licensedAgent;
      }
      else
      {
        // Turns a 14-character id into 13 characters by taking indexes 0–6 and 8–13 and dropping
        // index 7.
        productId = licensedAgent.Substring( 0, 7 ) + licensedAgent.Substring( 8, 6 );
      }

      // Upper-casing makes the prefix and check characters match regardless of case; the invariant
      // culture keeps this independent of the machine's locale.
      productId = productId.ToUpper( CultureInfo.InvariantCulture );

      // Runs the full prefix and check-character test on the normalised id.
      isValid = IsValid;

      Logger.MethodEnd( methodName );
    }
    #endregion

    #region Private members

    /// <summary>
    /// Field initialisers run before the constructor body, so these placeholders are always
    /// replaced by agentLetters.
    /// </summary>
    private char LETTER_1 = '?';
    private char LETTER_2 = '?';

    private static ushort MakeWord( char c1, char c2 )
    {
      // Packs c1 into the low byte and c2 into the high byte, so each pair of characters compares
      // as one 16-bit value.
      return ( ushort )( ( c2 << 8 ) + c1 );
    }

    private static ushort WordFromBits( byte a, byte b, byte c, byte d )
    {
      // Keeps only the low 4 bits of each argument, so CharToByte values above 15 lose their top
      // bit.
      return ( ushort )( ( a & 0xf ) | ( ( b & 0xf ) << 4 ) | ( ( c & 0xf ) << 8 ) | ( ( d & 0xf ) << 12 ) );
    }

    /// <summary>
    /// Gives the two expected check characters for indexes 11 and 12, packed by MakeWord. The
    /// 16-bit table CRC is reduced modulo 1024 and split into two base-32 digits. For example, 1000
    /// gives 31 ('Z') and 8 ('A').
    /// </summary>
    private ushort CalculateCRC()
    {
      string methodName = @"Agent::CalculateCRC";
      Logger.MethodStart( methodName );

      // Variables.
      ushort[] table =
      {
        // LOW ADDR OF TABLE      
        0x0000, 0x0089, 0x0112, 0x019b, 0x0224, 0x02ad, 0x0336, 0x03bf,
        0x0448, 0x04c1, 0x055a, 0x05d3, 0x066c, 0x06e5, 0x077e, 0x07f7,
        0x0081, 0x0008, 0x0193, 0x011a, 0x02a5, 0x022c, 0x03b7, 0x033e,
        0x04c9, 0x0440, 0x05db, 0x0552, 0x06ed, 0x0664, 0x07ff, 0x0776,
        0x0102, 0x018b, 0x0010, 0x0099, 0x0326, 0x03af, 0x0234, 0x02bd,
        0x054a, 0x05c3, 0x0458, 0x04d1, 0x076e, 0x07e7, 0x067c, 0x06f5,
        0x0183, 0x010a, 0x0091, 0x0018, 0x03a7, 0x032e, 0x02b5, 0x023c,
        0x05cb, 0x0542, 0x04d9, 0x0450, 0x07ef, 0x0766, 0x06fd, 0x0674,
        0x0204, 0x028d, 0x0316, 0x039f, 0x0020, 0x00a9, 0x0132, 0x01bb,
        0x064c, 0x06c5, 0x075e, 0x07d7, 0x0468, 0x04e1, 0x057a, 0x05f3,
        0x0285, 0x020c, 0x0397, 0x031e, 0x00a1, 0x0028, 0x01b3, 0x013a,
        0x06cd, 0x0644, 0x07df, 0x0756, 0x04e9, 0x0460, 0x05fb, 0x0572,
        0x0306, 0x038f, 0x0214, 0x029d, 0x0122, 0x01ab, 0x0030, 0x00b9,
        0x074e, 0x07c7, 0x065c, 0x06d5, 0x056a, 0x05e3, 0x0478, 0x04f1,
        0x0387, 0x030e, 0x0295, 0x021c, 0x01a3, 0x012a, 0x00b1, 0x0038,
        0x07cf, 0x0746, 0x06dd, 0x0654, 0x05eb, 0x0562, 0x04f9, 0x0470,
        0x0408, 0x0481, 0x051a, 0x0593, 0x062c, 0x06a5, 0x073e, 0x07b7,
        0x0040, 0x00c9, 0x0152, 0x01db, 0x0264, 0x02ed, 0x0376, 0x03ff,
        0x0489, 0x0400, 0x059b, 0x0512, 0x06ad, 0x0624, 0x07bf, 0x0736,
        0x00c1, 0x0048, 0x01d3, 0x015a, 0x02e5, 0x026c, 0x03f7, 0x037e,
        0x050a, 0x0583, 0x0418, 0x0491, 0x072e, 0x07a7, 0x063c, 0x06b5,
        0x0142, 0x01cb, 0x0050, 0x00d9, 0x0366, 0x03ef, 0x0274, 0x02fd,
        0x058b, 0x0502, 0x0499, 0x0410, 0x07af, 0x0726, 0x06bd, 0x0634,
        0x01c3, 0x014a, 0x00d1, 0x0058, 0x03e7, 0x036e, 0x02f5, 0x027c,
        0x060c, 0x0685, 0x071e, 0x0797, 0x0428, 0x04a1, 0x053a, 0x05b3,
        0x0244, 0x02cd, 0x0356, 0x03df, 0x0060, 0x00e9, 0x0172, 0x01fb,
        0x068d, 0x0604, 0x079f, 0x0716, 0x04a9, 0x0420, 0x05bb, 0x0532,
        0x02c5, 0x024c, 0x03d7, 0x035e, 0x00e1, 0x0068, 0x01f3, 0x017a,
        0x070e, 0x0787, 0x061c, 0x0695, 0x052a, 0x05a3, 0x0438, 0x04b1,
        0x0346, 0x03cf, 0x0254, 0x02dd, 0x0162, 0x01eb, 0x0070, 0x00f9,
        0x078f, 0x0706, 0x069d, 0x0614, 0x05ab, 0x0522, 0x04b9, 0x0430,
        0x03c7, 0x034e, 0x02d5, 0x025c, 0x01e3, 0x016a, 0x00f1, 0x0078
      };

      // Initialise crc to 0.
      ushort crc = 0;

      // Calculate CRC over first 11 chars of string.
      for ( int i = 0; i < 11; i++ )
      {
        // Calculate new crc.
        crc = ( ushort )( table[ ( crc & 0xff ) ^ productId[ i ] ] ^ ( crc >> 8 ) );
      }

      // Converts Key Serial from 0...1023 (1024 numbers) to 2 characters.
      crc = ( ushort )( crc % 1024 );

      // The high five bits of the 10-bit value become the first character, which belongs at index
      // 11.
      ushort numbercha = ( ushort )( crc / 32 ); // d div 32 = a

      // ---- Berechnet Character aus Zahl ----
      // 0...31, a
      // letter = a mod 32 = b
      crc = ( ushort )( crc - ( numbercha * 32 ) );

      // First char
      ushort result = MakeWord( WordToChar( numbercha ), WordToChar( crc ) );

      Logger.MethodEnd( methodName, result );

      return result;
    }

    /// <summary>
    /// Inverse of WordToChar: '2'–'9' give 0–7, 'A'–'H' give 8–15, 'J'–'N' give 16–20, and
    /// everything else is counted from 'P' at 21.
    /// </summary>
    private static byte CharToByte( char c )
    {
      byte b = ( byte )c;
      if ( ( '2' <= c ) && ( c <= '9' ) ) return ( byte )( b - '2' + 0 );
      else if ( ( 'A' <= c ) && ( c <= 'H' ) ) return ( byte )( b - 'A' + 8 );
      else if ( ( 'J' <= c ) && ( c <= 'N' ) ) return ( byte )( b - 'J' + 16 );
      else return ( byte )( b - 'P' + 21 );
    }

    private static char WordToChar( ushort w )
    {
      // 8 digits, 8 letters, 5 letters and 11 letters ('P'–'Z') make the 32 symbols for 0..31.
      if ( w < 8 )
      {
        return ( char )( '2' + w );
      }
      else if ( w < 16 )
      {
        return ( char )( 'A' + ( w - 8 ) );
      }
      else if ( w < 21 )
      {
        return ( char )( 'J' + ( w - 16 ) );
      }
      return ( char )( 'P' + ( w - 21 ) );
    }

    #endregion

    #region Internal properties
    internal bool IsValid
    {
      get
      {
        // The CRC is recomputed on every read; the comparison fails if the characters at indexes
        // 11 and 12 are in the wrong order.
        return ( LETTER_1 == productId[ 0 ] ) && ( LETTER_2 == productId[ 1 ] ) && CalculateCRC() == MakeWord( productId[ 11 ], productId[ 12 ] );
      }
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Decodes indexes 5 and 6 as the low and high nibbles. For example, '3' gives 1 and 'B' gives
    /// 9, so the result is 1 | 9&lt;&lt;4 = 145.
    /// </summary>
    public PowerControlsAgent AgentID
    {
      get
      {
        // Just two digit here cause i know it's only two long
        return ( PowerControlsAgent )WordFromBits( CharToByte( productId[ 5 ] ), CharToByte( productId[ 6 ] ), 0, 0 );
      }
    }
    #endregion
  }
}
