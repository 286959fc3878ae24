/*
 * Builds lists that pair PowerControlsAgent values with display names, in two fixed groups: a Pcex
 * group of fifteen agents and a Pcsp group of four shared agents. Names come from an
 * IAgentNameProvider when one is given; otherwise they come from
 * AgentNameProvider.StaticGetAgentName. The GetAgentNameByKey overloads build new lists on every
 * call and search the Pcex group before the Pcsp group, using FindAgentByKey. AgentInfo objects
 * compare by name, ignoring case, so a list of them can be sorted alphabetically.
 */
using System;
using System.Collections.Generic;

using LannoNex.Diagnostics;
using Valnenix.CLM.SharedTypes;
using Valnenix.CLM.CLS.Interfaces;
using PowerControlsAgent = Valnenix.CLM.SharedTypes.PowerControlsAgents.PowerControlsAgent;

namespace Valnenix.CLM.CLS
{
  /// <summary>
  /// Immutable pair of an agent's display name and its enum key; nothing can change either value
  /// after construction.
  /// </summary>
  public class AgentInfo : IComparable<AgentInfo>
  {
    #region Constructors
    /// <summary>
    /// Stores the values as given; a null name is not rejected here.
    /// </summary>
    public AgentInfo( string agentName, PowerControlsAgent agentId )
    {
      string methodName = @"LicenseReader::AgentInfo::AgentInfo";
      Logger.MethodStart( methodName, new object[] { agentName, agentId } );

      this.agentName = agentName;
      this.agentId = agentId;

      Logger.MethodEnd( methodName );
    }
    #endregion

    #region Public properties
    public string AgentName
    {
      get
      {
        return ( agentName );
      }
    }

    public PowerControlsAgent AgentID
    {
      get
      {
        return ( agentId );
      }
    }
    #endregion

    #region IComparable<AgentInfo> Members

    /// <summary>
    /// Orders by name with an ordinal, case-insensitive comparison, so "sea" and "SEA" compare
    /// equal. The argument must not be null because its field is read directly.
    /// </summary>
    public int CompareTo( AgentInfo agent )
    {
      string methodName = @"LicenseReader::AgentInfo::CompareTo";
      Logger.MethodStart( methodName, new object[] { agent } );

      // string.Compare ranks a null name before any non-null name.
      int result = string.Compare( agentName, agent.agentName, StringComparison.OrdinalIgnoreCase );

      Logger.MethodEnd( methodName, result );

      return ( result );
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Linear search: the first entry with the key wins, and an empty list or no match gives false
    /// with an empty name.
    /// </summary>
    public static bool FindAgentByKey( List<AgentInfo> agents, PowerControlsAgent agentKey, out string agentName )
    {
      foreach ( AgentInfo agent in agents )
      {
        if ( agent.AgentID == agentKey )
        {
          agentName = agent.AgentName;
          return ( true );
        }
      }

      agentName = "";
      return ( false );
    }

    /// <summary>
    /// Returns the Pcex name if the key is in both groups, because that group is searched first. A
    /// null provider falls back to the static names through GetPcexAgents and GetPcspAgents.
    /// </summary>
    public static bool GetAgentNameByKey( PowerControlsAgent agentKey, IAgentNameProvider agentNameProvider, out string agentName )
    {
      if ( FindAgentByKey( GetPcexAgents( agentNameProvider ), agentKey, out agentName ) )
      {
        return ( true );
      }
      if ( FindAgentByKey( GetPcspAgents( agentNameProvider ), agentKey, out agentName ) )
      {
        return ( true );
      }

      agentName = "";
      return ( false );
    }

    /// <summary>
    /// Same lookup as the provider overload, but it always uses the static names.
    /// </summary>
    public static bool GetAgentNameByKey( PowerControlsAgent agentKey, out string agentName )
    {
      if ( FindAgentByKey( GetPcexAgents(), agentKey, out agentName ) )
      {
        return ( true );
      }
      if ( FindAgentByKey( GetPcspAgents(), agentKey, out agentName ) )
      {
        return ( true );
      }

      agentName = "";
      return ( false );
    }

    /// <summary>
    /// Pcex list in a fixed order, named by the given provider. The provider is called once per
    /// agent on every call.
    /// </summary>
    public static List<AgentInfo> GetPcexAgents( IAgentNameProvider agentNameProvider )
    {
      string methodName = @"AgentInfo::GetPcexAgents";
      Logger.MethodStart( methodName );

      // A null provider gives the same list as the parameterless overload.
      if ( agentNameProvider == null )
      {
        return ( GetPcexAgents() );
      }

      List<AgentInfo> agentList = new List<AgentInfo>();

      // The order of these adds sets the list order and the search order in FindAgentByKey; sort
      // with CompareTo if alphabetical order is needed.
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Ambient ),         PowerControlsAgent.Ambient ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Cyber ),           PowerControlsAgent.Cyber ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.CyberQpe ),        PowerControlsAgent.CyberQpe ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Crypto ),          PowerControlsAgent.Crypto ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Electro ),         PowerControlsAgent.Electro ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.GenericSignal ),   PowerControlsAgent.GenericSignal ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Hep ),             PowerControlsAgent.Hep ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Ind ),             PowerControlsAgent.Ind ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.IndQpe ),          PowerControlsAgent.IndQpe ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Maint ),           PowerControlsAgent.Maint ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.OtherInterferer ), PowerControlsAgent.OtherInterferer ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Phs ),             PowerControlsAgent.Phs ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Satcom ),          PowerControlsAgent.Satcom ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.SatcomQpe ),       PowerControlsAgent.SatcomQpe ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.Sea ),             PowerControlsAgent.Sea ) );
      Logger.MethodEnd( methodName, agentList );

      return ( agentList );
    }

    /// <summary>
    /// Builds the same fifteen Pcex keys in the same order as the provider overload, with names
    /// from the static lookup.
    /// </summary>
    public static List<AgentInfo> GetPcexAgents()
    {
      string methodName = @"AgentInfo::GetPcexAgents";
      Logger.MethodStart( methodName );

      List<AgentInfo> agentList = new List<AgentInfo>();

      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Ambient ), PowerControlsAgent.Ambient ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Cyber ), PowerControlsAgent.Cyber ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.CyberQpe ), PowerControlsAgent.CyberQpe ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Crypto ), PowerControlsAgent.Crypto ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Electro ), PowerControlsAgent.Electro ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.GenericSignal ), PowerControlsAgent.GenericSignal ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Hep ), PowerControlsAgent.Hep ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Ind ), PowerControlsAgent.Ind ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.IndQpe ), PowerControlsAgent.IndQpe ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Maint ), PowerControlsAgent.Maint ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.OtherInterferer ), PowerControlsAgent.OtherInterferer ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Phs ), PowerControlsAgent.Phs ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Satcom ), PowerControlsAgent.Satcom ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.SatcomQpe ), PowerControlsAgent.SatcomQpe ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.Sea ), PowerControlsAgent.Sea ) );

      Logger.MethodEnd( methodName, agentList );

      return ( agentList );
    }

    /// <summary>
    /// Returns all the shared agent types.
    /// The list can be used to cross reference between the C# enum value of an agent key and its
    /// equivalent string value
    /// </summary>
    public static List<AgentInfo> GetPcspAgents( IAgentNameProvider agentNameProvider )
    {
      string methodName = @"AgentInfo::GetPcspAgents";
      Logger.MethodStart( methodName );

      // A null provider gives the same list as the parameterless overload.
      if ( agentNameProvider == null )
      {
        return ( GetPcspAgents() );
      }

      List<AgentInfo> agentList = new List<AgentInfo>();

      // The four shared keys, in the order FindAgentByKey searches them.
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.GenSignalShared ), PowerControlsAgent.GenSignalShared ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.HepShared ), PowerControlsAgent.HepShared ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.PhaseShifter ), PowerControlsAgent.PhaseShifter ) );
      agentList.Add( new AgentInfo( agentNameProvider.GetAgentName( PowerControlsAgent.SeaShared ), PowerControlsAgent.SeaShared ) );

      Logger.MethodEnd( methodName, agentList );

      return ( agentList );
    }

    /// <summary>
    /// Builds the same four Pcsp keys as the provider overload, with names from the static lookup.
    /// </summary>
    public static List<AgentInfo> GetPcspAgents()
    {
      string methodName = @"AgentInfo::GetPcspAgents";
      Logger.MethodStart( methodName );

      List<AgentInfo> agentList = new List<AgentInfo>();

      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.GenSignalShared ), PowerControlsAgent.GenSignalShared ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.HepShared ), PowerControlsAgent.HepShared ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.PhaseShifter ), PowerControlsAgent.PhaseShifter ) );
      agentList.Add( new AgentInfo( AgentNameProvider.StaticGetAgentName( PowerControlsAgent.SeaShared ), PowerControlsAgent.SeaShared ) );

      Logger.MethodEnd( methodName, agentList );

      return ( agentList );
    }

    /// <summary>
    /// Always returns a new empty list; the provider argument is not read.
    /// </summary>
    public static List<AgentInfo> GetPcSqlAgents( IAgentNameProvider agentNameProvider )
    {
      string methodName = @"AgentInfo::GetPcSqlAgents";
      Logger.MethodStart( methodName );

      List<AgentInfo> agentList = new List<AgentInfo>();

      Logger.MethodEnd( methodName, agentList );

      return ( agentList );
    }
    #endregion

    #region Private members
    /// <summary>
    /// Set only in the constructor and read through AgentName, AgentID and CompareTo.
    /// </summary>
    private string agentName;
    private PowerControlsAgent agentId;
    #endregion
  }
}
