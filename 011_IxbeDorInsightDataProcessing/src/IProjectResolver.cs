/*
 * Resolves a Project from a nullable Guid id together with a project name.
 */
using System;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IProjectResolver
	{
		Project GetProject(Guid? projectId, string projectName);
	}
}
