/*
 * Maps each error code to a fixed, ordered list of suggested remedies for the user. Determine is
 * an iterator: nothing runs until the sequence is enumerated, and each enumeration reruns the
 * switch, yielding the actions of the matching case in order and stopping at its break. Many codes
 * share one case body, so related failures get identical advice. Any code with no case falls to
 * the default and yields the single customer-support action, so the sequence is never empty.
 * RuntimeError copies the result into a list at creation and prints it under an
 * order-of-importance header.
 */
using System.Collections.Generic;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Model.ErrorHandling
{
    public class RecommendedActions
    {
        /// <summary>
        /// Holds no state, so calls are independent and may be repeated; the order of yields within
        /// a case is the order in which callers list the actions.
        /// </summary>
        public static IEnumerable<RecommendedActionType> Determine(ErrorCodeType errorCode)
        {
            switch (errorCode)
            {
                // The two remedies move the two ends toward each other: newer sensor firmware is
                // listed first, then an older user interface.
                case ErrorCodeType.E_PROTOCOL_TOO_LOW:
                    yield return RecommendedActionType.SENSOR_FIRMWARE_NEWER_VERSION_REQUIRED;
                    yield return RecommendedActionType.USER_INTERFACE_OLDER_VERSION_REQUIRED;
                    break;
                // Mirror of the case above with the order swapped: a newer user interface comes
                // first, then older sensor firmware.
                case ErrorCodeType.E_PROTOCOL_TOO_HIGH:
                    yield return RecommendedActionType.USER_INTERFACE_NEWER_VERSION_REQUIRED;
                    yield return RecommendedActionType.SENSOR_FIRMWARE_OLDER_VERSION_REQUIRED;
                    break;
                // A failed ping yields seven checks covering sensor power, cabling, network
                // equipment, adapter setup, IP address and subnet. Unlike the connection-failure
                // group below, it leaves out the IP-uniqueness, ping and firewall checks.
                case ErrorCodeType.E_SENSOR_PING_FAILED:
                    yield return RecommendedActionType.SENSOR_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.SENSOR_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_ADAPTER_VERIFY_PROPERLY_CONFIGURED;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_SUBNET_VALID;
                    break;
                // Eighteen connection-failed and connection-lost codes share one ten-step
                // checklist. It holds the seven ping-failure checks plus IP uniqueness, a
                // successful ping and firewall exclusions, with uniqueness placed between the
                // IP-address and subnet checks.
                case ErrorCodeType.E_CONNECTION_FAILED_SOCKET_NULL:
                case ErrorCodeType.E_CONNECTION_FAILED_SOCKET_CLOSED:
                case ErrorCodeType.E_CONNECTION_FAILED_TIMEOUT:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_POLL:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_CONNECT:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_SEND:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_BEGIN_RECEIVE:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_READ_BYTES:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_IS_COMPLETED:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_END_RECEIVE:
                case ErrorCodeType.E_CONNECTION_FAILED_EXCEPTION_CLIENT_CONNECTED:
                case ErrorCodeType.E_CONNECTION_LOST_SOCKET_NULL:
                case ErrorCodeType.E_CONNECTION_LOST_SOCKET_CLOSED:
                case ErrorCodeType.E_CONNECTION_LOST_ZERO_BYTE_READ:
                case ErrorCodeType.E_CONNECTION_LOST_COMPLETION_FLAG:
                case ErrorCodeType.E_CONNECTION_LOST_EXCEPTION:
                case ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_CONNECT_CALLBACK:
                case ErrorCodeType.E_CONNECTION_LOST_EXCEPTION_ASYNCH_RECEIVE_CALLBACK:
                    yield return RecommendedActionType.SENSOR_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.SENSOR_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_ADAPTER_VERIFY_PROPERLY_CONFIGURED;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_UNIQUE;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_SUBNET_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_PING_SUCCESSFULL;
                    yield return RecommendedActionType.FIREWALL_VERIFY_NO_FIREWALL_EXCLUSIONS;
                    break;
                // Both state-machine codes point at the sensor itself: first check that it is not
                // stalled, then that its version is supported.
                case ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE:
                case ErrorCodeType.E_CONNECTION_LOST_STATE_MACHINE_ZERO_BYTES_NEEDED:
                    yield return RecommendedActionType.SENSOR_VERIFY_NOT_STALLED;
                    yield return RecommendedActionType.SENSOR_VERIFY_SUPPORTED_VERSION;
                    break;
                // Eight keep-alive, receive and transmit codes for timeouts, parsing and overrun.
                // Each yields the adapter link speed and duplex check before the stalled-sensor
                // check.
                case ErrorCodeType.E_CONNECTION_LOST_KEEP_ALIVE_EXPIRED:
                case ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_NO_DATA:
                case ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_PARTIAL_DATA:
                case ErrorCodeType.E_CONNECTION_RECEIVE_PARSING_ERROR:
                case ErrorCodeType.E_CONNECTION_RECEIVE_OVERRUN:
                case ErrorCodeType.E_CONNECTION_RECEIVE_TIMED_OUT_UNKNOWN_STATE:
                case ErrorCodeType.E_CONNECTION_TRANSMIT_TIMED_OUT_NO_DATA:
                case ErrorCodeType.E_CONNECTION_TRANSMIT_TIMED_OUT_PARTIAL_DATA:
                    yield return RecommendedActionType.NETWORK_ADAPTER_VERIFY_NETWORK_LINK_SPEED_AND_DUPLEX;
                    yield return RecommendedActionType.SENSOR_VERIFY_NOT_STALLED;
                    break;
                // With no listener on the sensor, both actions are compatibility checks, firmware
                // first and then device.
                case ErrorCodeType.E_CONNECTION_REFUSED_NO_LISTENER:
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_FIRMWARE_COMPATIBILITY;
                    yield return RecommendedActionType.ETHERNET_VERIFY_DEVICE_COMPATIBILITY;
                    break;
                // When another client holds the connection, check for that client first, then rule
                // out a duplicate sensor IP address.
                case ErrorCodeType.E_CONNECTION_REFUSED_ALREADY_CONNECTED:
                    yield return RecommendedActionType.ETHERNET_VERIFY_NO_OTHER_CLIENT_CONNECTED;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_UNIQUE;
                    break;
                // Ten send-buffer, event, keep-alive, format and overlapped-receive exception
                // codes. Each yields five actions, running from a newer user interface through
                // compatibility and emulator firewall checks to a reconnect as the last entry.
                case ErrorCodeType.E_CONNECTION_ERROR_SEND_BUFFER_EXCEPTION_PREPARE:
                case ErrorCodeType.E_CONNECTION_ERROR_SEND_BUFFER_INVALID_BYTES_NEEDED:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_STATUS_UPDATE:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_CHANNEL_LOG_UPDATE:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PORT_STATE:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_CAPTURE:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FIRED_EVENT_PROTOCOL:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_KEEP_ALIVE_CHECK:
                case ErrorCodeType.E_CONNECTION_ERROR_EXCEPTION_FORMAT_REQUEST:
                case ErrorCodeType.E_CONNECTION_ERROR_ASYNCH_RECEIVE_CALLBACK_OVERLAPPED:
                    yield return RecommendedActionType.USER_INTERFACE_NEWER_VERSION_REQUIRED;
                    yield return RecommendedActionType.ETHERNET_VERIFY_DEVICE_COMPATIBILITY;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_FIRMWARE_COMPATIBILITY;
                    yield return RecommendedActionType.FIREWALL_VERIFY_EMULATOR_SETUP;
                    yield return RecommendedActionType.USER_INTERFACE_RECONNECT_TO_SENSOR;
                    break;
                // For a release-type mismatch both ends must come from matching releases, with the
                // user interface listed first.
                case ErrorCodeType.E_RELEASE_TYPE_MISMATCH:
                    yield return RecommendedActionType.USER_INTERFACE_MATCHING_RELEASE_REQUIRED;
                    yield return RecommendedActionType.SENSOR_FIRMWARE_MATCHING_RELEASE_REQUIRED;
                    break;
                // Each of the three firmware-update manifest codes yields one action. TOO_LOW maps
                // to an older user interface and TOO_HIGH to a newer one, the same direction as
                // the user-interface advice in the protocol cases.
                case ErrorCodeType.E_FIRMWARE_UPDATE_MANIFEST_PREFIX_INVALID:
                    yield return RecommendedActionType.FIRMWARE_UPDATE_SELECT_VALID_FILE;
                    break;
                case ErrorCodeType.E_FIRMWARE_UPDATE_MANIFEST_VERSION_TOO_LOW:
                    yield return RecommendedActionType.USER_INTERFACE_OLDER_VERSION_REQUIRED;
                    break;
                case ErrorCodeType.E_FIRMWARE_UPDATE_MANIFEST_VERSION_TOO_HIGH:
                    yield return RecommendedActionType.USER_INTERFACE_NEWER_VERSION_REQUIRED;
                    break;
                // Sixteen display-refresh exception codes all yield only a reconnect to the
                // sensor.
                case ErrorCodeType.E_DISPLAY_REFRESH_UNHANDLED_EXCEPTION:
                case ErrorCodeType.E_DISPLAY_REFRESH_INVALID_CAPTURED_INSPECTION:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_CHILD_VMS_CREATE:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_CHILD_VMS_RELEASE:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_DATA_VALUES_ATTACH:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_DATA_VALUES_DETACH:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_CREATE:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_UPDATE_INPUTS:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_INSPECTION_UPDATE_RESULTS:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_DISPLAY_IMAGE_UPDATE:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_PIXEL_UPDATE:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_PIXEL_SELECTED_TOOL:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_VECTOR_UPDATE:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_VECTOR_UPDATE_TOOL:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_VECTOR_CLEAR:
                case ErrorCodeType.E_DISPLAY_REFRESH_EXCEPTION_ANNOTATION_RELEASE_ELEMENTS:
                    yield return RecommendedActionType.USER_INTERFACE_RECONNECT_TO_SENSOR;
                    break;
                // These are the codes that RuntimeError.HandleFileIOException registers: an I/O or
                // access failure points at permissions, and a bad format points at the file
                // itself.
                case ErrorCodeType.E_SYSTEM_IO_EXCEPTION:
                    yield return RecommendedActionType.FILE_SYSTEM_PERMISSIONS;
                    break;
                case ErrorCodeType.E_INVALID_FILE_FORMAT:
                    yield return RecommendedActionType.FILE_SYSTEM_VERIFY_VALID_FILE;
                    break;
                // Reaching the tool limit has a single remedy, removing tools.
                case ErrorCodeType.E_MAX_TOOLS_REACHED:
                    yield return RecommendedActionType.REMOVE_TOOLS;
                    break;
                // An exception while selecting an inspection log yields only the
                // newer-user-interface action.
                case ErrorCodeType.E_INSPECTION_LOG_SELECTION_EXCEPTION:
                    yield return RecommendedActionType.USER_INTERFACE_NEWER_VERSION_REQUIRED;
                    break;
                // Five emulator descriptor, availability and start-up failures yield a
                // user-interface reinstall first, then the emulator firewall setup check.
                case ErrorCodeType.E_EMULATOR_DESCRIPTOR_INVALID:
                case ErrorCodeType.E_EMULATOR_NOT_AVAILABLE:
                case ErrorCodeType.E_EMULATOR_STARTUP_TIMEOUT:
                case ErrorCodeType.E_EMULATOR_STARTUP_EXCEPTION:
                case ErrorCodeType.E_EMULATOR_BEGIN_READ_EXCEPTION:
                    yield return RecommendedActionType.USER_INTERFACE_REINSTALL;
                    yield return RecommendedActionType.FIREWALL_VERIFY_EMULATOR_SETUP;
                    break;
                // Four failures to kill the emulator process yield only a computer reboot.
                case ErrorCodeType.E_EMULATOR_KILL_EXCEPTION_WIN32:
                case ErrorCodeType.E_EMULATOR_KILL_EXCEPTION_NOT_SUPPORTED:
                case ErrorCodeType.E_EMULATOR_KILL_EXCEPTION_INVALID_OPERATION:
                case ErrorCodeType.E_EMULATOR_KILL_EXIT_TIMEOUT:
                    yield return RecommendedActionType.REBOOT_COMPUTER;
                    break;
                // When the emulator is already in use, closing the other running instance is
                // listed before the reboot fallback.
                case ErrorCodeType.E_EMULATOR_ALREADY_IN_USE:
                    yield return RecommendedActionType.USER_INTERFACE_CLOSE_OTHER_INSTANCE_RUNNING_EMULATOR;
                    yield return RecommendedActionType.REBOOT_COMPUTER;
                    break;
                // Four maintenance-event timeouts reuse the ten-step connection checklist, except
                // that a sensor reboot replaces its first step, the sensor-energized check.
                case ErrorCodeType.E_MAINTEVENT_IMAGE_UPLOAD_ERROR_TIMEOUT:
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_TIMEOUT:
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_UPLOAD_ERROR_TIMEOUT:
                case ErrorCodeType.E_MAINTEVENT_FW_UPDATE_TIMEOUT:
                    yield return RecommendedActionType.SENSOR_REBOOT;
                    yield return RecommendedActionType.SENSOR_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_ADAPTER_VERIFY_PROPERLY_CONFIGURED;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_UNIQUE;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_SUBNET_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_PING_SUCCESSFULL;
                    yield return RecommendedActionType.FIREWALL_VERIFY_NO_FIREWALL_EXCLUSIONS;
                    break;
                // Six maintenance-event parameter, lookup, header, compatibility and internal
                // errors escalate in four steps: a reconnect, a sensor reboot, the latest
                // firmware, then the latest user interface.
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_PARAM:
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_NO_SUCH_INSPECTION:
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_BAD_HEADER:
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_DOWNLOAD_ERROR_INCOMPATIBLE:
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_UPLOAD_ERROR_PARAM:
                case ErrorCodeType.E_MAINTEVENT_INTERNAL_ERROR:
                    yield return RecommendedActionType.USER_INTERFACE_RECONNECT_TO_SENSOR;
                    yield return RecommendedActionType.SENSOR_REBOOT;
                    yield return RecommendedActionType.SENSOR_FIRMWARE_TRY_LATEST_VERSION;
                    yield return RecommendedActionType.USER_INTERFACE_TRY_LATEST_VERSION;
                    break;
                // This case and the next yield the same two try-latest-version actions under
                // separate labels.
                case ErrorCodeType.E_INDUSTRIALPROTOCOL_MAP_GENERIC_NAK:
                    yield return RecommendedActionType.SENSOR_FIRMWARE_TRY_LATEST_VERSION;
                    yield return RecommendedActionType.USER_INTERFACE_TRY_LATEST_VERSION;
                    break;
                case ErrorCodeType.E_MAINTEVENT_INSPECTION_UPLOAD_ERROR_FEATURE_INCOMPATIBLE:
                    yield return RecommendedActionType.SENSOR_FIRMWARE_TRY_LATEST_VERSION;
                    yield return RecommendedActionType.USER_INTERFACE_TRY_LATEST_VERSION;
                    break;
                // A firmware update refused while clients are connected has one action: make sure
                // no other client is connected.
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_CLIENTS_CONNECTED:
                    yield return RecommendedActionType.ETHERNET_VERIFY_NO_OTHER_CLIENT_CONNECTED;
                    break;
                // A firmware-update timeout yields three sensor-side steps: power, not stalled,
                // then reboot.
                case ErrorCodeType.E_FIRMWARE_UPDATE_TIMEOUT:
                    yield return RecommendedActionType.SENSOR_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.SENSOR_VERIFY_NOT_STALLED;
                    yield return RecommendedActionType.SENSOR_REBOOT;
                    break;
                // A firmware-update maintenance error yields twelve actions. The first three match
                // the timeout case, and the other nine are the connection checklist from the cable
                // check onward, ending with the firewall check.
                case ErrorCodeType.E_MAINTEVENT_FW_UPDATE_ERROR:
                    yield return RecommendedActionType.SENSOR_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.SENSOR_VERIFY_NOT_STALLED;
                    yield return RecommendedActionType.SENSOR_REBOOT;
                    yield return RecommendedActionType.SENSOR_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_ENERGIZED;
                    yield return RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_CABLES_CONNECTED;
                    yield return RecommendedActionType.NETWORK_ADAPTER_VERIFY_PROPERLY_CONFIGURED;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_UNIQUE;
                    yield return RecommendedActionType.ETHERNET_VERIFY_SENSOR_SUBNET_VALID;
                    yield return RecommendedActionType.ETHERNET_VERIFY_PING_SUCCESSFULL;
                    yield return RecommendedActionType.FIREWALL_VERIFY_NO_FIREWALL_EXCLUSIONS;
                    break;
                // Six internal firmware-update failure codes yield only a sensor reboot.
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_NOT_RUNNING:
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_MAILBOX:
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_INTERNAL_TASK_UNRESPONSIVE:
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_PREPARING_FLASH:
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_SAVING_TO_FLASH:
                case ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_BOOT_UPDATING:
                    yield return RecommendedActionType.SENSOR_REBOOT;
                    break;

                // Any other value ends here with the single customer-support action, including an
                // integer cast to ErrorCodeType that names no member.
                default:
                    yield return RecommendedActionType.SUPPORT_CALL_CUSTOMER_SUPPORT;
                    break;
            }
        }
    }
}
