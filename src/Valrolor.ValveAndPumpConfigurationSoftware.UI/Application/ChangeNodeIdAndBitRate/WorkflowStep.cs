namespace Valrolor.ValveAndPumpConfigurationSoftware.UI.Application.ChangeNodeIdAndBitRate
{
	/// <summary>
	/// Steps that are part of the change node id and bit rate workflow.
	/// </summary>
	public enum WorkflowStep
	{
		/// <summary>
		/// No workflow step has been executed, yet.
		/// </summary>
		Start,

		/// <summary>
		/// Change field bus interface node id and bit rate by LSS.
		/// </summary>
		FieldBusInterfaceByLss,

		/// <summary>
		/// Change field bus interface node id and bit rate by SDO Upload/Download.
		/// </summary>
		FieldBusInterfaceBySdo,

		/// <summary>
		/// Change service interface node id and bit rate by SDO Upload/Download.
		/// </summary>
		ServiceInterfaceBySdo
	}
}
