/*
 * Holds an ordered list of member definitions, each pairing a numeric id and a text id with a
 * MemberType. Callers build the list through two Add overloads, one taking a ready definition and
 * one constructing it. Neither overload checks for duplicates or null, so entries stay in
 * insertion order exactly as added.
 */
using System.Collections.Generic;

namespace BelveTor.Model.Common
{
	/// <summary>
	/// All internal members required to obtain 1 set of data from the sensor
	/// </summary>
	public class AggregateMemberDefinition
	{
		private int _memberNumericId;
		private string _memberTextId;
		private MemberType _memberType;

		public int MemberNumericId
		{
			get { return _memberNumericId; }
			set { _memberNumericId = value; }
		}

		public string MemberTextId
		{
			get { return _memberTextId; }
			set { _memberTextId = value; }
		}

		public MemberType MemberType
		{
			get { return _memberType; }
			set { _memberType = value; }
		}

		public AggregateMemberDefinition(int numericId, string textId, MemberType type)
		{
			_memberNumericId = numericId;
			_memberTextId = textId;
			_memberType = type;
		}
	}

	/// <summary>
	/// Used by view models managing aggregate connections
	/// </summary>
	public class AggregateMemberList
	{
		private List<AggregateMemberDefinition> _memberList = new List<AggregateMemberDefinition>();

		/// <summary>
		/// Returns the live list itself, not a copy, so callers can also add or remove entries
		/// directly without going through Add.
		/// </summary>
		public List<AggregateMemberDefinition> MemberList
		{
			get { return _memberList; }
		}

		public void Add(AggregateMemberDefinition newDef)
		{
			_memberList.Add(newDef);
		}

		public void Add(int numericId, string textId, MemberType type)
		{
			_memberList.Add(new AggregateMemberDefinition(numericId, textId, type));
		}
	}
}
