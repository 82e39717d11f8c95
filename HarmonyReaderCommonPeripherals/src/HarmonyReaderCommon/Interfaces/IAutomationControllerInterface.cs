/*
 * Contract for the controller of an automated conveyor line. It pushes state changes through
 * events, each bool carrying the new value and each string a reason. It exposes every conveyor and
 * sorter section as an IAutomationConveyorInterface and drives the button lights and the light
 * stack, with optional blinking. It runs through Run until its token is cancelled. The Get methods
 * let callers read the current emergency-stop, reset-needed and health state instead of waiting
 * for an event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace HarmonyReaderCommon.Interfaces
{
    public interface IAutomationControllerInterface
    {
        public event Action<bool> ConnectionStateChanged;
        public event Action<bool, string> EmergencyStopActiveChanged;
        public event Action<bool> ResetNeededChanged;
        public event Action<bool, string> HealthNotOkChanged;
        public event Action<bool> StartSensorChange;
        public event Action<bool> BufferEndSensorChange;
        public event Action<bool> RfidStartSensorChange;
        public event Action<bool> RfidStopSensorChange;
        public event Action<bool> TunnelEndSensorChange;
        public event Action<bool> OutFeedEndSensorChange;
        public event Action<bool> SorterForwardEndSensorChange;
        public event Action<bool> SorterExitEndSensorChange;
        public event Action<bool> ForwardLaneFullSensorChange;
        public event Action<bool> ExitLaneFullSensorChange;
        /// <summary>
        /// Button events carry no payload; they signal a press only.
        /// </summary>
        public event Action ResetButtonPressed;
        public event Action StartButtonPressed;
        public event Action StopButtonPressed;
        public event Action<bool> TunnelHatchClosedChange;

        public IAutomationConveyorInterface InFeedConveyor { get; }
        public IAutomationConveyorInterface BufferConveyor { get; }
        public IAutomationConveyorInterface TunnelConveyor { get; }
        public IAutomationConveyorInterface OutFeedConveyor { get; }
        public IAutomationConveyorInterface ExitLaneConveyor { get; }
        public IAutomationConveyorInterface ForwardLaneConveyor { get; }
        public IAutomationConveyorInterface SorterInFeed { get; }
        public IAutomationConveyorInterface SorterOutFeed { get; }
        public IAutomationConveyorInterface SorterRotatableHead1 { get; }
        public IAutomationConveyorInterface SorterRotatableHead2 { get; }
        public IAutomationConveyorInterface SorterRotatableHead1Exit { get; }
        public IAutomationConveyorInterface SorterRotatableHead2Exit { get; }
        public Task Reset();
        /// <summary>
        /// blink defaults to false, so passing only enable gives a steady on or off light.
        /// </summary>
        public Task SetResetButtonLight(bool enable, bool blink = false);
        public Task SetStartButtonLight(bool enable, bool blink = false);
        public Task SetStopButtonLight(bool enable, bool blink = false);
        public Task SetLightStackBlue(bool enable, bool blink = false);
        public Task SetLightStackGreen(bool enable, bool blink = false);
        public Task SetLightStackOrange(bool enable, bool blink = false);
        public Task SetLightStackRed(bool enable, bool blink = false);

        public Task Run(CancellationToken cancellationToken);

        /// <summary>
        /// The default implementation returns 10000; implementers may override it with their own
        /// value.
        /// </summary>
        public decimal DefaultConveyorTimeOut => 10000;

        /// <summary>
        /// The tuple pairs the flag with its reason, the same pair that EmergencyStopActiveChanged
        /// carries.
        /// </summary>
        public (bool IsEmergencyStopActive, string Reason) GetEmergencyStopActiveAndReason();

        public bool GetResetNeeded();

        /// <summary>
        /// Like the emergency-stop getter, pairs the flag with a reason string, matching the shape
        /// of HealthNotOkChanged.
        /// </summary>
        public (bool IsHealthNotOk, string Reason) GetHealthNotOkAndReason();
    }
}
