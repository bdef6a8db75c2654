using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MurderMystery.Mobile
{
    /// <summary>
    /// Glue between the iOS account card and the on-screen keyboard: remembers which field has
    /// the keyboard (IosFormScroll keeps it visible), moves on with the keyboard's Return key from
    /// email to password to confirmation, and submits once, holding the form while the account
    /// request runs.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class IosAccountAutofill : MonoBehaviour
    {
        /// <summary>The account field that last took the keyboard, or null.</summary>
        public static TMP_InputField FocusedField { get; private set; }

        TMP_InputField _email;
        TMP_InputField _password;
        TMP_InputField _confirm;
        Button _submit;
        Action _submitAction;
        bool _register;
        bool _submitting;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetState() { FocusedField = null; }

        /// <summary>
        /// confirm is null on the sign-in form. submitAction sends the form; it runs when the
        /// submit button is pressed or Return is pressed on the last field.
        /// </summary>
        public void Configure(TMP_InputField email, TMP_InputField password, TMP_InputField confirm,
            Button submit, Action submitAction)
        {
            _email = email;
            _password = password;
            _confirm = confirm;
            _submit = submit;
            _submitAction = submitAction;
            _register = confirm != null;
            Watch(_email, () => Focus(_password));
            Watch(_password, () => { if (_register && _confirm != null) Focus(_confirm); else Submit(); });
            Watch(_confirm, Submit);
        }

        void Watch(TMP_InputField field, Action onReturn)
        {
            if (field == null) return;
            field.onSelect.AddListener(_ => FocusedField = field);
            field.onDeselect.AddListener(_ => { if (FocusedField == field) FocusedField = null; });
            field.onSubmit.AddListener(_ => onReturn());
        }

        void Focus(TMP_InputField field)
        {
            if (field == null || !field.gameObject.activeInHierarchy) return;
            EventSystem.current?.SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            FocusedField = field;
        }

        /// <summary>Sends the form once; repeated presses while a request runs are ignored.</summary>
        public void Submit()
        {
            if (_submitting) return;
            // Dropping the selection hides the keyboard before the request starts.
            FocusedField = null;
            EventSystem.current?.SetSelectedGameObject(null);
            _submitAction?.Invoke();
        }

        /// <summary>
        /// Sign-in (false) or account creation (true): on a new account Return on the password
        /// moves on to the confirmation instead of sending the form.
        /// </summary>
        public void SetMode(bool register)
        {
            _register = register;
        }

        /// <summary>Holds the form while the account request runs.</summary>
        public void SetSubmitting()
        {
            _submitting = true;
            SetInteractable(false);
        }

        /// <summary>
        /// The account request succeeded: the form lets go and the passwords leave the screen.
        /// </summary>
        public void Complete()
        {
            _submitting = false;
            FocusedField = null;
            if (_password != null) _password.SetTextWithoutNotify(string.Empty);
            if (_confirm != null) _confirm.SetTextWithoutNotify(string.Empty);
            SetInteractable(true);
        }

        void SetInteractable(bool interactable)
        {
            if (_email != null) _email.interactable = interactable;
            if (_password != null) _password.interactable = interactable;
            if (_confirm != null) _confirm.interactable = interactable;
            if (_submit != null) _submit.interactable = interactable;
        }

        void OnDisable()
        {
            if (FocusedField != null && FocusedField.transform.IsChildOf(transform))
                FocusedField = null;
        }
    }
}
