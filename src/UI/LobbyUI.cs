/*
 * Lobby screen that styles its inputs and buttons, then on Create posts the device id and display
 * name to the session API. It stores the returned session, player and room ids on GameManager and
 * opens a network room with that code. Join skips the API and passes the typed room code straight
 * to NetworkBootstrap. Status messages go to the on-screen text, when set, and always to the log.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using MurderMystery.Core;
using MurderMystery.Network;
using TMPro;
using System;
using System.Threading.Tasks;
using System.Text;

namespace MurderMystery.UI
{
    public class LobbyUI : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] private TMP_InputField displayNameInput;
        [SerializeField] private TMP_InputField roomCodeInput;
        [SerializeField] private Button createButton;
        [SerializeField] private Button joinButton;
        [SerializeField] private TextMeshProUGUI statusText;

        // Generate or retrieve a persistent device ID for session recovery
        private string DeviceId
        {
            get
            {
                // On first access a GUID is created and saved to PlayerPrefs, so later reads and
                // later runs return the same value.
                string id = PlayerPrefs.GetString("DeviceId", "");
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    PlayerPrefs.SetString("DeviceId", id);
                    PlayerPrefs.Save();
                }
                return id;
            }
        }

        private void Start()
        {
            // Both buttons are wired before styling; the async handlers return to Unity at their
            // first await.
            createButton.onClick.AddListener(OnCreateClicked);
            joinButton.onClick.AddListener(OnJoinClicked);

            ApplyArtDecoPresentation();
        }

        private void ApplyArtDecoPresentation()
        {
            ArtDecoTheme.StyleButton(createButton, ArtDecoTheme.Teal, true);
            ArtDecoTheme.StyleButton(joinButton, ArtDecoTheme.LacquerRaised, true);
            StyleInput(displayNameInput);
            StyleInput(roomCodeInput);
            if (statusText != null)
            {
                statusText.color = ArtDecoTheme.MutedIvory;
                ArtDecoTheme.StyleText(statusText);
            }
        }

        private static void StyleInput(TMP_InputField input)
        {
            // A missing field is skipped, so the lobby styles whichever inputs are assigned.
            if (input == null) return;

            var surface = input.targetGraphic as Image;
            if (surface != null)
            {
                surface.color = ArtDecoTheme.Card;
                ArtDecoTheme.StyleCard(surface, true);
            }
            if (input.textComponent != null)
            {
                input.textComponent.color = ArtDecoTheme.Ivory;
                ArtDecoTheme.StyleText(input.textComponent);
            }
            // The placeholder is recoloured only when it is a TextMeshProUGUI; other graphics keep
            // their colour.
            if (input.placeholder is TextMeshProUGUI placeholder)
            {
                placeholder.color = ArtDecoTheme.MutedIvory;
                ArtDecoTheme.StyleText(placeholder);
            }
            ArtDecoTheme.StyleInput(input, false);
            input.caretColor = ArtDecoTheme.GoldBright;
            // Selection uses the theme teal at 65% opacity.
            input.selectionColor = new Color(ArtDecoTheme.Teal.r, ArtDecoTheme.Teal.g,
                ArtDecoTheme.Teal.b, 0.65f);
        }

        /// <summary>
        /// Field names are snake_case because JsonUtility writes public field names unchanged as
        /// JSON keys, giving device_id and display_name in the body.
        /// </summary>
        [Serializable]
        private class CreateSessionRequest
        {
            public string device_id;
            public string display_name;
        }

        private async void OnCreateClicked()
        {
            SetStatus("Creating session...");

            string url = $"{GameManager.Instance.ApiBaseUrl}/sessions";
            // The body uses DeviceId, which creates and saves an id on first use.
            string jsonBody = JsonUtility.ToJson(new CreateSessionRequest { device_id = DeviceId, display_name = displayNameInput.text });
            
            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonBody));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                // The loop yields with Task.Yield until isDone and resumes on Unity's
                // synchronization context, so the result is read on the main thread.
                var op = PlaytestConnection.Send(request);
                while (!op.isDone)
                    await Task.Yield();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    // JsonUtility matches response keys to SessionConfig's field names, such as
                    // session_id and room_code.
                    var sessionData = JsonUtility.FromJson<SessionConfig>(request.downloadHandler.text);

                    GameManager.Instance.SessionId = sessionData.session_id;
                    GameManager.Instance.PlayerId = sessionData.player_id;
                    GameManager.Instance.RoomCode = sessionData.room_code;

                    // The room is created only after the ids are stored; because the await sits
                    // inside the using block, the request is disposed only after CreateRoom's task
                    // finishes.
                    SetStatus($"Room created: {sessionData.room_code}");

                    // Now create the Fish-Net Room
                    await NetworkBootstrap.Instance.CreateRoom(sessionData.room_code);
                }
                else
                {
                    // request.error carries the transport or HTTP error text.
                    SetStatus($"Error: {request.error}");
                }
            }
        }

        private async void OnJoinClicked()
        {
            SetStatus("Joining...");
            // The code is trimmed and upper-cased, so " ab12 " joins as "AB12"; no API call is
            // made before joining.
            string code = roomCodeInput.text.Trim().ToUpper();
            await NetworkBootstrap.Instance.JoinRoom(code);
        }

        private void SetStatus(string message)
        {
            // Every status is logged, even when no status text is assigned.
            if (statusText != null) statusText.text = message;
            Debug.Log($"[Lobby] {message}");
        }
    }
}
