/*
 * Wraps a single ProcessStep and re-exposes its properties one for one, with every getter and
 * setter reading or writing the wrapped step directly. Only the private field is a data member, so
 * serialization carries the whole step and none of the forwarding properties. Assigning Step swaps
 * the object all other properties act on, and a null step makes each of them throw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;

namespace WcfDataService.Code.ProcessImport
{
  [DataContract]
  public class ProcessStepCandidate
  {
    /// <summary>
    /// The only serialized state. DataContractSerializer does not run the constructor, so after
    /// deserialization this holds only what was sent.
    /// </summary>
    [DataMember]
    private ProcessStep _step;

    public ProcessStepCandidate()
    {
      // Created up front so the forwarding properties work on a new instance before any Step is
      // assigned.
      _step = new ProcessStep();
    }

    /// <summary>
    /// Assigning here replaces the target of every other property; values set earlier stay on the
    /// old step.
    /// </summary>
    public ProcessStep Step
    {
      get
      {
        return _step;
      }
      set
      {
        _step = value;
      }
    }

    /// <summary>
    /// Forwarded independently of the SubProcess reference and the IsSubprocess flag; nothing here
    /// keeps them consistent.
    /// </summary>
    public Guid SubProcessId
    {
      get
      {
        return _step.SubProcessId;
      }
      set
      {
        _step.SubProcessId = value;
      }
    }

    public string StepTextStyle
    {
      get
      {
        return _step.StepTextStyle;
      }
      set
      {
        _step.StepTextStyle = value;
      }
    }

    public string StepBorderStyle
    {
      get
      {
        return _step.StepBorderStyle;
      }
      set
      {
        _step.StepBorderStyle = value;
      }
    }

    /// <summary>
    /// Returns the step's own list object, so adding to it changes the step.
    /// </summary>
    public List<VariableMapping> VariableMapping
    {
      get
      {
        return _step.VariableMapping;
      }
      set
      {
        _step.VariableMapping = value;
      }
    }

    public bool IsStartStep
    {
      get
      {
        return _step.IsStartStep;
      }
      set
      {
        _step.IsStartStep = value;
      }
    }

    public bool IsFinishStep
    {
      get
      {
        return _step.IsFinishStep;
      }
      set
      {
        _step.IsFinishStep = value;
      }
    }

    public bool IsAsynchronous
    {
      get
      {
        return _step.IsAsynchronous;
      }
      set
      {
        _step.IsAsynchronous = value;
      }
    }

    public bool IsRepeated
    {
      get
      {
        return _step.IsRepeated;
      }
      set
      {
        _step.IsRepeated = value;
      }
    }

    /// <summary>
    /// Gets and sets the step's array reference directly.
    /// </summary>
    public byte[] Image
    {
      get
      {
        return _step.Image;
      }
      set
      {
        _step.Image = value;
      }
    }

    public bool IsSubprocess
    {
      get
      {
        return _step.IsSubprocess;
      }
      set
      {
        _step.IsSubprocess = value;
      }
    }

    public string TimeField
    {
      get
      {
        return _step.TimeField;
      }
      set
      {
        _step.TimeField = value;
      }
    }

    public DocumentReference<RecordDocument> Record
    {
      get
      {
        return _step.Record;
      }
      set
      {
        _step.Record = value;
      }
    }

    public DocumentReference<Process> SubProcess
    {
      get
      {
        return _step.SubProcess;
      }
      set
      {
        _step.SubProcess = value;
      }
    }

    public int Number
    {
      get
      {
        return _step.Number;
      }
      set
      {
        _step.Number = value;
      }
    }

    public int SwimlaneIndex
    {
      get
      {
        return _step.SwimlaneIndex;
      }
      set
      {
        _step.SwimlaneIndex = value;
      }
    }

    public string Title
    {
      get
      {
        return _step.Title;
      }
      set
      {
        _step.Title = value;
      }
    }

    /// <summary>
    /// Read-only because the step exposes only a getter for it.
    /// </summary>
    public string TitleOrEvent
    {
      get
      {
        return _step.TitleOrEvent;
      }
    }

    public string FieldId
    {
      get
      {
        return _step.FieldId;
      }
      set
      {
        _step.FieldId = value;
      }
    }

    public string FieldDisplayValue
    {
      get
      {
        return _step.FieldDisplayValue;
      }
      set
      {
        _step.FieldDisplayValue = value;
      }
    }

    public string FieldValue
    {
      get
      {
        return _step.FieldValue;
      }
      set
      {
        _step.FieldValue = value;
      }
    }

    /// <summary>
    /// Passes the step's coordinates object through unchanged.
    /// </summary>
    public ComponentCoordinates Coordinates
    {
      get
      {
        return _step.Coordinates;
      }
      set
      {
        _step.Coordinates = value;
      }
    }

    public double Cost
    {
      get
      {
        return _step.Cost;
      }
      set
      {
        _step.Cost = value;
      }
    }
  }
}
