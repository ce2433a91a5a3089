/*
 * Carries a named list of TaskItem objects for one project id as a TransportCommand. The
 * constructor keeps the caller's list itself rather than a copy, so later changes to that list
 * show through Items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
	public class RegisterTaskCommand: TransportCommand
	{
        public RegisterTaskCommand()
        {
        }

		public RegisterTaskCommand( List< TaskItem > items, Guid projectId, string name)
		{
			_items = items;
			_projectId = projectId;
            _name = name;
		}

		[DataMember]
		public Guid ProjectId
		{
			get => _projectId;
			set => _projectId = value;
		}

		[DataMember]
		public string Name
		{
			get => _name;
			set => _name = value;
		}

		[DataMember]
		public List< TaskItem > Items
		{
			get => _items;
			set => _items = value;
		}

		private List< TaskItem > _items;
		private Guid _projectId;
		private string _name;
	}
}
