using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.ServiceModel;

using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Properties
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources
	{
		private static System.Resources.ResourceManager resourceMan;
		private static System.Globalization.CultureInfo resourceCulture;

		[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					System.Resources.ResourceManager temp = new System.Resources.ResourceManager("IxbeDor.Insight.DataDefs.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string AggregationQueryAggregation
		{
			get
			{
				return ResourceManager.GetString("AggregationQueryAggregation", resourceCulture);
			}
		}

		internal static string AggregationQueryCountChecking
		{
			get
			{
				return ResourceManager.GetString("AggregationQueryCountChecking", resourceCulture);
			}
		}

		internal static string ArchetypeSettingsBase_ArchetypeId_Description
		{
			get
			{
				return ResourceManager.GetString("ArchetypeSettingsBase_ArchetypeId_Description", resourceCulture);
			}
		}

		internal static string ArchetypeSettingsBase_ArchetypeId_DisplayName
		{
			get
			{
				return ResourceManager.GetString("ArchetypeSettingsBase_ArchetypeId_DisplayName", resourceCulture);
			}
		}
		
		internal static string BothDirection
		{
			get
			{
				return ResourceManager.GetString("BothDirection", resourceCulture);
			}
		}

		internal static string CacheQueryCache
		{
			get
			{
				return ResourceManager.GetString("CacheQueryCache", resourceCulture);
			}
		}

		internal static string CacheQueryOneRowLoad
		{
			get
			{
				return ResourceManager.GetString("CacheQueryOneRowLoad", resourceCulture);
			}
		}

		internal static string CreateLifecycleOnBatchStart
		{
			get
			{
				return ResourceManager.GetString("CreateLifecycleOnBatchStart", resourceCulture);
			}
		}

		internal static string CreateLifecycleOnFirstUse
		{
			get
			{
				return ResourceManager.GetString("CreateLifecycleOnFirstUse", resourceCulture);
			}
		}

		internal static string CreateLifecycleOnSystemStart
		{
			get
			{
				return ResourceManager.GetString("CreateLifecycleOnSystemStart", resourceCulture);
			}
		}

		internal static string DistributionArchetypeSettings_EscalationInterval_Description
		{
			get
			{
				return ResourceManager.GetString("DistributionArchetypeSettings_EscalationInterval_Description", resourceCulture);
			}
		}

		internal static string DistributionArchetypeSettings_EscalationInterval_DisplayName
		{
			get
			{
				return ResourceManager.GetString("DistributionArchetypeSettings_EscalationInterval_DisplayName", resourceCulture);
			}
		}

		internal static string DistributionArchetypeSettings_GapDuration_Description
		{
			get
			{
				return ResourceManager.GetString("DistributionArchetypeSettings_GapDuration_Description", resourceCulture);
			}
		}

		internal static string DistributionArchetypeSettings_GapDuration_DisplayName
		{
			get
			{
				return ResourceManager.GetString("DistributionArchetypeSettings_GapDuration_DisplayName", resourceCulture);
			}
		}

		internal static string DistributionArchetypeSettings_QuerySubscribersRefresh_Description
		{
			get
			{
				return ResourceManager.GetString("DistributionArchetypeSettings_QuerySubscribersRefresh_Description", resourceCulture);
			}
		}

		internal static string DistributionArchetypeSettings_QuerySubscribersRefresh_DisplayName
		{
			get
			{
				return ResourceManager.GetString("DistributionArchetypeSettings_QuerySubscribersRefresh_DisplayName", resourceCulture);
			}
		}
		
		internal static string DownDirection
		{
			get
			{
				return ResourceManager.GetString("DownDirection", resourceCulture);
			}
		}

		internal static string ETimeOperation_Add
		{
			get
			{
				return ResourceManager.GetString("ETimeOperation_Add", resourceCulture);
			}
		}

		internal static string ETimeOperation_Substract
		{
			get
			{
				return ResourceManager.GetString("ETimeOperation_Substract", resourceCulture);
			}
		}

		internal static string EXC_UnableToLoadAccelerator
		{
			get
			{
				return ResourceManager.GetString("EXC_UnableToLoadAccelerator", resourceCulture);
			}
		}

		internal static string EXC_UnableToLoadEMailNotifications
		{
			get
			{
				return ResourceManager.GetString("EXC_UnableToLoadEMailNotifications", resourceCulture);
			}
		}

		internal static string EXC_UnableToSaveAccelerator
		{
			get
			{
				return ResourceManager.GetString("EXC_UnableToSaveAccelerator", resourceCulture);
			}
		}

		internal static string EXC_UnableToSaveDimension
		{
			get
			{
				return ResourceManager.GetString("EXC_UnableToSaveDimension", resourceCulture);
			}
		}

		internal static string EXC_UnableToSaveEMailNotifications
		{
			get
			{
				return ResourceManager.GetString("EXC_UnableToSaveEMailNotifications", resourceCulture);
			}
		}

		internal static string ExpireLifecycleAfterUse
		{
			get
			{
				return ResourceManager.GetString("ExpireLifecycleAfterUse", resourceCulture);
			}
		}

		internal static string ExpireLifecycleNever
		{
			get
			{
				return ResourceManager.GetString("ExpireLifecycleNever", resourceCulture);
			}
		}

		internal static string ExpireLifecycleOnBatchEnd
		{
			get
			{
				return ResourceManager.GetString("ExpireLifecycleOnBatchEnd", resourceCulture);
			}
		}

		internal static string GridLayout_GridSize_Description
		{
			get
			{
				return ResourceManager.GetString("GridLayout_GridSize_Description", resourceCulture);
			}
		}

		internal static string GridLayout_GridSize_DisplayName
		{
			get
			{
				return ResourceManager.GetString("GridLayout_GridSize_DisplayName", resourceCulture);
			}
		}

		internal static string GridLayoutCoordinate_Column_Description
		{
			get
			{
				return ResourceManager.GetString("GridLayoutCoordinate_Column_Description", resourceCulture);
			}
		}

		internal static string GridLayoutCoordinate_Column_DisplayName
		{
			get
			{
				return ResourceManager.GetString("GridLayoutCoordinate_Column_DisplayName", resourceCulture);
			}
		}

		internal static string GridLayoutCoordinate_Row_Description
		{
			get
			{
				return ResourceManager.GetString("GridLayoutCoordinate_Row_Description", resourceCulture);
			}
		}

		internal static string GridLayoutCoordinate_Row_DisplayName
		{
			get
			{
				return ResourceManager.GetString("GridLayoutCoordinate_Row_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_AnchorPart_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_AnchorPart_Description", resourceCulture);
			}
		}

		internal static string IconArea_AnchorPart_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_AnchorPart_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_AnchorShiftType_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_AnchorShiftType_Description", resourceCulture);
			}
		}

		internal static string IconArea_AnchorShiftType_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_AnchorShiftType_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_FocusPoint_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_FocusPoint_Description", resourceCulture);
			}
		}

		internal static string IconArea_FocusPoint_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_FocusPoint_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_HorizontalShiftValue_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_HorizontalShiftValue_Description", resourceCulture);
			}
		}

		internal static string IconArea_HorizontalShiftValue_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_HorizontalShiftValue_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_Icon_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_Icon_Description", resourceCulture);
			}
		}

		internal static string IconArea_Icon_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_Icon_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_ResizingDirection_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_ResizingDirection_Description", resourceCulture);
			}
		}

		internal static string IconArea_ResizingDirection_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_ResizingDirection_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_Size_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_Size_Description", resourceCulture);
			}
		}

		internal static string IconArea_Size_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_Size_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_SizeInAttentionState_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_SizeInAttentionState_Description", resourceCulture);
			}
		}

		internal static string IconArea_SizeInAttentionState_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_SizeInAttentionState_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_SizeInSelectedState_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_SizeInSelectedState_Description", resourceCulture);
			}
		}

		internal static string IconArea_SizeInSelectedState_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_SizeInSelectedState_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_SizeInStandartState_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_SizeInStandartState_Description", resourceCulture);
			}
		}

		internal static string IconArea_SizeInStandartState_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_SizeInStandartState_DisplayName", resourceCulture);
			}
		}

		internal static string IconArea_VerticalShiftValue_Description
		{
			get
			{
				return ResourceManager.GetString("IconArea_VerticalShiftValue_Description", resourceCulture);
			}
		}

		internal static string IconArea_VerticalShiftValue_DisplayName
		{
			get
			{
				return ResourceManager.GetString("IconArea_VerticalShiftValue_DisplayName", resourceCulture);
			}
		}

		internal static string InfoArea_SizeHeight_Description
		{
			get
			{
				return ResourceManager.GetString("InfoArea_SizeHeight_Description", resourceCulture);
			}
		}

		internal static string InfoArea_SizeHeight_DisplayName
		{
			get
			{
				return ResourceManager.GetString("InfoArea_SizeHeight_DisplayName", resourceCulture);
			}
		}

		internal static string InfoArea_SizeInSelectedStateHeight_Description
		{
			get
			{
				return ResourceManager.GetString("InfoArea_SizeInSelectedStateHeight_Description", resourceCulture);
			}
		}

		internal static string InfoArea_SizeInSelectedStateWidth_Description
		{
			get
			{
				return ResourceManager.GetString("InfoArea_SizeInSelectedStateWidth_Description", resourceCulture);
			}
		}

		internal static string InfoArea_SizeWidth_Description
		{
			get
			{
				return ResourceManager.GetString("InfoArea_SizeWidth_Description", resourceCulture);
			}
		}

		internal static string InfoArea_SizeWidth_DisplayName
		{
			get
			{
				return ResourceManager.GetString("InfoArea_SizeWidth_DisplayName", resourceCulture);
			}
		}

		internal static string LdapIntegrationKind_Groups
		{
			get
			{
				return ResourceManager.GetString("LdapIntegrationKind_Groups", resourceCulture);
			}
		}

		internal static string LdapIntegrationKind_Users
		{
			get
			{
				return ResourceManager.GetString("LdapIntegrationKind_Users", resourceCulture);
			}
		}
		
		internal static string LeftDirection
		{
			get
			{
				return ResourceManager.GetString("LeftDirection", resourceCulture);
			}
		}

		internal static string NameArea_Alignment_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_Alignment_Description", resourceCulture);
			}
		}

		internal static string NameArea_Alignment_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_Alignment_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_Color_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_Color_Description", resourceCulture);
			}
		}

		internal static string NameArea_Color_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_Color_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_Distance_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_Distance_Description", resourceCulture);
			}
		}

		internal static string NameArea_Distance_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_Distance_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_Font_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_Font_Description", resourceCulture);
			}
		}

		internal static string NameArea_Font_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_Font_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_NameAreaPosition_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_NameAreaPosition_Description", resourceCulture);
			}
		}

		internal static string NameArea_NameAreaPosition_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_NameAreaPosition_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_Size_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_Size_Description", resourceCulture);
			}
		}

		internal static string NameArea_Size_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_Size_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_SizeHeight_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_SizeHeight_Description", resourceCulture);
			}
		}

		internal static string NameArea_SizeWidth_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_SizeWidth_Description", resourceCulture);
			}
		}

		internal static string NameArea_Text_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_Text_Description", resourceCulture);
			}
		}

		internal static string NameArea_Text_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_Text_DisplayName", resourceCulture);
			}
		}

		internal static string NameArea_WordWrapFlag_Description
		{
			get
			{
				return ResourceManager.GetString("NameArea_WordWrapFlag_Description", resourceCulture);
			}
		}

		internal static string NameArea_WordWrapFlag_DisplayName
		{
			get
			{
				return ResourceManager.GetString("NameArea_WordWrapFlag_DisplayName", resourceCulture);
			}
		}

		internal static string Node_HaveIconArea_Description
		{
			get
			{
				return ResourceManager.GetString("Node_HaveIconArea_Description", resourceCulture);
			}
		}

		internal static string Node_HaveIconArea_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Node_HaveIconArea_DisplayName", resourceCulture);
			}
		}

		internal static string Node_HaveInfoArea_Description
		{
			get
			{
				return ResourceManager.GetString("Node_HaveInfoArea_Description", resourceCulture);
			}
		}

		internal static string Node_HaveInfoArea_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Node_HaveInfoArea_DisplayName", resourceCulture);
			}
		}

		internal static string Node_HaveNameArea_Description
		{
			get
			{
				return ResourceManager.GetString("Node_HaveNameArea_Description", resourceCulture);
			}
		}

		internal static string Node_HaveNameArea_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Node_HaveNameArea_DisplayName", resourceCulture);
			}
		}

		internal static string Node_MUIcon_Description
		{
			get
			{
				return ResourceManager.GetString("Node_MUIcon_Description", resourceCulture);
			}
		}

		internal static string Node_MUIcon_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Node_MUIcon_DisplayName", resourceCulture);
			}
		}

		internal static string Node_MultipleNode_Description
		{
			get
			{
				return ResourceManager.GetString("Node_MultipleNode_Description", resourceCulture);
			}
		}

		internal static string Node_MultipleNode_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Node_MultipleNode_DisplayName", resourceCulture);
			}
		}

		internal static string Node_Name_Description
		{
			get
			{
				return ResourceManager.GetString("Node_Name_Description", resourceCulture);
			}
		}

		internal static string Node_Name_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Node_Name_DisplayName", resourceCulture);
			}
		}
		
		internal static string NodeAreaSizeOutOfRange
		{
			get
			{
				return ResourceManager.GetString("NodeAreaSizeOutOfRange", resourceCulture);
			}
		}

		internal static string OlapTimeFormats
		{
			get
			{
				return ResourceManager.GetString("OlapTimeFormats", resourceCulture);
			}
		}

		internal static string ProcessViolatorPropertyName
		{
			get
			{
				return ResourceManager.GetString("ProcessViolatorPropertyName", resourceCulture);
			}
		}

		internal static string RightDirection
		{
			get
			{
				return ResourceManager.GetString("RightDirection", resourceCulture);
			}
		}

		internal static string SchemaElement_Coordinate_Description
		{
			get
			{
				return ResourceManager.GetString("SchemaElement_Coordinate_Description", resourceCulture);
			}
		}

		internal static string SchemaElement_Coordinate_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SchemaElement_Coordinate_DisplayName", resourceCulture);
			}
		}

		internal static string SchemaElement_Layout_Description
		{
			get
			{
				return ResourceManager.GetString("SchemaElement_Layout_Description", resourceCulture);
			}
		}

		internal static string SchemaElement_Layout_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SchemaElement_Layout_DisplayName", resourceCulture);
			}
		}

		internal static string SchemaElement_Name_Description
		{
			get
			{
				return ResourceManager.GetString("SchemaElement_Name_Description", resourceCulture);
			}
		}

		internal static string SchemaElement_Name_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SchemaElement_Name_DisplayName", resourceCulture);
			}
		}

		internal static string SchemaNode_MultiNode_Description
		{
			get
			{
				return ResourceManager.GetString("SchemaNode_MultiNode_Description", resourceCulture);
			}
		}

		internal static string SchemaNode_MultiNode_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SchemaNode_MultiNode_DisplayName", resourceCulture);
			}
		}

		internal static string SchemaTransition_PreCondition_Description
		{
			get
			{
				return ResourceManager.GetString("SchemaTransition_PreCondition_Description", resourceCulture);
			}
		}

		internal static string SchemaTransition_PreCondition_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SchemaTransition_PreCondition_DisplayName", resourceCulture);
			}
		}

		internal static string SchemaTransition_Time_Description
		{
			get
			{
				return ResourceManager.GetString("SchemaTransition_Time_Description", resourceCulture);
			}
		}

		internal static string SchemaTransition_Time_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SchemaTransition_Time_DisplayName", resourceCulture);
			}
		}

		internal static string SetLayout_Direction_Description
		{
			get
			{
				return ResourceManager.GetString("SetLayout_Direction_Description", resourceCulture);
			}
		}

		internal static string SetLayout_Direction_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SetLayout_Direction_DisplayName", resourceCulture);
			}
		}

		internal static string SetLayout_Orientation_Description
		{
			get
			{
				return ResourceManager.GetString("SetLayout_Orientation_Description", resourceCulture);
			}
		}

		internal static string SetLayout_Orientation_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SetLayout_Orientation_DisplayName", resourceCulture);
			}
		}

		internal static string SetLayoutCoordinate_Number_Description
		{
			get
			{
				return ResourceManager.GetString("SetLayoutCoordinate_Number_Description", resourceCulture);
			}
		}

		internal static string SetLayoutCoordinate_Number_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SetLayoutCoordinate_Number_DisplayName", resourceCulture);
			}
		}

		internal static string SimulationArchetypeSettings_LoopSimulationDuration_Description
		{
			get
			{
				return ResourceManager.GetString("SimulationArchetypeSettings_LoopSimulationDuration_Description", resourceCulture);
			}
		}

		internal static string SimulationArchetypeSettings_LoopSimulationDuration_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SimulationArchetypeSettings_LoopSimulationDuration_DisplayName", resourceCulture);
			}
		}

		internal static string SimulationArchetypeSettings_SimulationDuration_Description
		{
			get
			{
				return ResourceManager.GetString("SimulationArchetypeSettings_SimulationDuration_Description", resourceCulture);
			}
		}

		internal static string SimulationArchetypeSettings_SimulationDuration_DisplayName
		{
			get
			{
				return ResourceManager.GetString("SimulationArchetypeSettings_SimulationDuration_DisplayName", resourceCulture);
			}
		}

		internal static string StarLayout_EndAngle_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayout_EndAngle_Description", resourceCulture);
			}
		}

		internal static string StarLayout_EndAngle_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StarLayout_EndAngle_DisplayName", resourceCulture);
			}
		}

		internal static string StarLayout_Shape_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayout_Shape_Description", resourceCulture);
			}
		}

		internal static string StarLayout_Shape_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StarLayout_Shape_DisplayName", resourceCulture);
			}
		}

		internal static string StarLayout_ShapeSize_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayout_ShapeSize_Description", resourceCulture);
			}
		}

		internal static string StarLayout_ShapeSize_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StarLayout_ShapeSize_DisplayName", resourceCulture);
			}
		}

		internal static string StarLayout_ShapeSizeHeight_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayout_ShapeSizeHeight_Description", resourceCulture);
			}
		}

		internal static string StarLayout_ShapeSizeWidth_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayout_ShapeSizeWidth_Description", resourceCulture);
			}
		}

		internal static string StarLayout_StartAngle_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayout_StartAngle_Description", resourceCulture);
			}
		}

		internal static string StarLayout_StartAngle_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StarLayout_StartAngle_DisplayName", resourceCulture);
			}
		}

		internal static string StarLayoutCoordinate_Number_Description
		{
			get
			{
				return ResourceManager.GetString("StarLayoutCoordinate_Number_Description", resourceCulture);
			}
		}

		internal static string StarLayoutCoordinate_Number_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StarLayoutCoordinate_Number_DisplayName", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_KPISavingMode_Description
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_KPISavingMode_Description", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_KPISavingMode_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_KPISavingMode_DisplayName", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_OrderTimeout_Description
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_OrderTimeout_Description", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_OrderTimeout_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_OrderTimeout_DisplayName", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_ProcessTimeout_Description
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_ProcessTimeout_Description", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_ProcessTimeout_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_ProcessTimeout_DisplayName", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_RealTimeCalculation_Description
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_RealTimeCalculation_Description", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_RealTimeCalculation_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_RealTimeCalculation_DisplayName", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_Recoverable_Description
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_Recoverable_Description", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_Recoverable_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StateEngineArchetypeSettings_Recoverable_DisplayName", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_SkipProcessesWithAbsentStartingEvent_Description {
			get {
				return ResourceManager.GetString("StateEngineArchetypeSettings_SkipProcessesWithAbsentStartingEvent_Des" +
						"cription", resourceCulture);
			}
		}

		internal static string StateEngineArchetypeSettings_SkipProcessesWithAbsentStartingEvent_DisplayName {
			get {
				return ResourceManager.GetString("StateEngineArchetypeSettings_SkipProcessesWithAbsentStartingEvent_Disp" +
						"layName", resourceCulture);
			}
		}
		
		internal static string StateEngineServiceSettings_TransportPort_Description
		{
			get
			{
				return ResourceManager.GetString("StateEngineServiceSettings_TransportPort_Description", resourceCulture);
			}
		}

		internal static string StateEngineServiceSettings_TransportPort_DisplayName
		{
			get
			{
				return ResourceManager.GetString("StateEngineServiceSettings_TransportPort_DisplayName", resourceCulture);
			}
		}

		internal static string TableJoiningType_FullOuterJoin
		{
			get
			{
				return ResourceManager.GetString("TableJoiningType_FullOuterJoin", resourceCulture);
			}
		}

		internal static string TableJoiningType_InnerJoin
		{
			get
			{
				return ResourceManager.GetString("TableJoiningType_InnerJoin", resourceCulture);
			}
		}

		internal static string TableJoiningType_LeftJoin
		{
			get
			{
				return ResourceManager.GetString("TableJoiningType_LeftJoin", resourceCulture);
			}
		}

		internal static string TableJoiningType_RightJoin
		{
			get
			{
				return ResourceManager.GetString("TableJoiningType_RightJoin", resourceCulture);
			}
		}

		internal static string TreeLayoutCoordinate_Number_Description
		{
			get
			{
				return ResourceManager.GetString("TreeLayoutCoordinate_Number_Description", resourceCulture);
			}
		}

		internal static string TreeLayoutCoordinate_Number_DisplayName
		{
			get
			{
				return ResourceManager.GetString("TreeLayoutCoordinate_Number_DisplayName", resourceCulture);
			}
		}

		internal static string UnableToLoadNamedConnectionInfo
		{
			get
			{
				return ResourceManager.GetString("UnableToLoadNamedConnectionInfo", resourceCulture);
			}
		}

		internal static string UnableToSaveNamedConnectionInfo
		{
			get
			{
				return ResourceManager.GetString("UnableToSaveNamedConnectionInfo", resourceCulture);
			}
		}

		internal static string UpdateLifecycleNever
		{
			get
			{
				return ResourceManager.GetString("UpdateLifecycleNever", resourceCulture);
			}
		}

		internal static string UpdateLifecycleNotExecute
		{
			get
			{
				return ResourceManager.GetString("UpdateLifecycleNotExecute", resourceCulture);
			}
		}

		internal static string UpdateLifecycleOnNewKey
		{
			get
			{
				return ResourceManager.GetString("UpdateLifecycleOnNewKey", resourceCulture);
			}
		}

		internal static string UpDirection
		{
			get
			{
				return ResourceManager.GetString("UpDirection", resourceCulture);
			}
		}

		internal static string Zone_BorderColor_Description
		{
			get
			{
				return ResourceManager.GetString("Zone_BorderColor_Description", resourceCulture);
			}
		}

		internal static string Zone_BorderColor_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Zone_BorderColor_DisplayName", resourceCulture);
			}
		}

		internal static string Zone_FillColor_Description
		{
			get
			{
				return ResourceManager.GetString("Zone_FillColor_Description", resourceCulture);
			}
		}

		internal static string Zone_FillColor_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Zone_FillColor_DisplayName", resourceCulture);
			}
		}

		internal static string Zone_SizeHeight_Description
		{
			get
			{
				return ResourceManager.GetString("Zone_SizeHeight_Description", resourceCulture);
			}
		}

		internal static string Zone_SizeWidth_Description
		{
			get
			{
				return ResourceManager.GetString("Zone_SizeWidth_Description", resourceCulture);
			}
		}

		internal static string Zone_ZoneSize_Description
		{
			get
			{
				return ResourceManager.GetString("Zone_ZoneSize_Description", resourceCulture);
			}
		}

		internal static string Zone_ZoneSize_DisplayName
		{
			get
			{
				return ResourceManager.GetString("Zone_ZoneSize_DisplayName", resourceCulture);
			}
		}
	}
}
