/*
 * Builds the link control shown in platform command editors. Given a ServerObject kind, it picks
 * an icon from the resources and a web page address, and wires the control's click to open that
 * address through the operating system shell. Most kinds map to a page under the cloud server base
 * address, while Work_Item, BusinessApps and Functions open their own base addresses.
 */
using RenlaTo.Commands.Platform.Properties;
using RenlaTo.Core.UI.Controls;
using System;
using System.Diagnostics;
using System.Drawing;

namespace RenlaTo.Commands.Platform.Library
{
    public static class ServerUIControls
    {
        /// <summary>
        /// Member names become the link caption with underscores turned into spaces. For example,
        /// Distributed_Lock gives "Open Cloud Distributed Lock", and BusinessApps shows as "Open
        /// Cloud BusinessApps".
        /// </summary>
        public enum ServerObject
        {
            Alert,
            Asset,
            Business_Event,
            Checkpoint,
            Credential,
            Distributed_Lock,
            Email,
            Job,
            Queue_Item,
            Work_Item,
            BusinessApps,
            Schedule,
            Storage,
            Functions
        }

        public static CommandItemControl CreateServerLinkControl(Color textColor, ServerObject serverObject)
        {
            var url = string.Empty;
            Bitmap image;
            string serverUrl = "https://cloudserver.example/";
            string businessCenterUrl = "https://businesscenter.example/";
            string businessAppsUrl = "https://businessapps.example/";
            string lighthouseUrl = "https://lighthouse.example/";
            switch (serverObject)
            {
                case ServerObject.Alert:
                    image = Resources.command_server_alert;
                    // += appends to the local serverUrl and url takes the result. The local is new
                    // on each call, so suffixes never pile up across calls.
                    url = serverUrl += "pages/alert/list";
                    break;
                case ServerObject.Asset:
                    image = Resources.command_server_asset;
                    url = serverUrl += "pages/asset/list";
                    break;
                case ServerObject.Business_Event:
                    image = Resources.command_server_business_event;
                    url = serverUrl += "pages/business-event/list";
                    break;
                case ServerObject.Checkpoint:
                    // Checkpoint has no icon of its own here and reuses the job icon.
                    image = Resources.command_server_job;
                    url = serverUrl += "pages/checkpoint";
                    break;
                case ServerObject.Credential:
                    image = Resources.command_server_credential;
                    url = serverUrl += "pages/credentials";
                    break;
                case ServerObject.Distributed_Lock:
                    image = Resources.command_server_distributed_lock;
                    url = serverUrl += "pages/locks/list";
                    break;
                case ServerObject.Email:
                    image = Resources.command_server_email;
                    url = serverUrl += "pages/emailaccount/list";
                    break;
                case ServerObject.Job:
                    image = Resources.command_server_job;
                    url = serverUrl += "pages/job/list";
                    break;
                case ServerObject.Queue_Item:
                    image = Resources.command_server_queue_item;
                    url = serverUrl += "pages/queueitems";
                    break;
                case ServerObject.Work_Item:
                    image = Resources.command_business_center_work_item;
                    url = businessCenterUrl;
                    break;
                case ServerObject.BusinessApps:
                    image = Resources.command_business_apps;
                    url = businessAppsUrl;
                    break;
                case ServerObject.Schedule:
                    image = Resources.command_server_schedule;
                    url = serverUrl += "pages/schedules";
                    break;
                case ServerObject.Storage:
                    image = Resources.command_server_storage;
                    url = serverUrl += "pages/file-manager";
                    break;
                case ServerObject.Functions:
                    image = Resources.command_lighthouse_functions;
                    url = lighthouseUrl;
                    break;
                // Every declared member has a case, so this branch is reached only by an
                // undeclared value such as a cast integer. It opens the server base page, and the
                // caption shows the number, e.g. "Open Cloud 99".
                default:
                    image = Resources.command_server_asset;
                    url = serverUrl;
                    break;
            }

            // Every link control gets the same control name, "CloudHelper"; only its image,
            // caption and target differ.
            var control = new CommandItemControl("CloudHelper", image, "Open Cloud " + serverObject.ToString().Replace('_', ' '), textColor);
            // The lambda captures this call's url, so each control opens its own page.
            control.Click += (sender, e) => { OnServerLinkControl_Click(url); };
            return control;
        }

        private static void OnServerLinkControl_Click(string url)
        {
            // UseShellExecute = true hands the address to the operating system's default handler.
            // On .NET Core and later the default is false, and starting a plain address without
            // the shell fails.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
