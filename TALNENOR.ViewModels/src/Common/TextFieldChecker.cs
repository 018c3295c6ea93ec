/*
 * Holds the text of one field and validates it with a list of functions that each return a success
 * flag and a message. HasError and ErrorLabel are the binding-facing result of the last Check or
 * SetCustomErrorLabel call. Status is computed from the text and HasError, so both setters raise a
 * Status change as well as their own. Check runs the functions in list order and stops at the
 * first failure, whose message becomes ErrorLabel.
 */
using TALNENOR.Interop.Common;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;

namespace TALNENOR.ViewModels.Common
{
    public class TextFieldChecker : MvxNotifyPropertyChanged, ICheckable
    {
        #region Instance Fields

        /// <summary>
        /// This stays null when the parameterless constructor gets no function, and Check then
        /// treats the field as having no rule.
        /// </summary>
        private readonly IList<Func<string, (bool, string)>> checkFuncs;
        private bool hasError;
        private string errorLabel;
        private string textFieldValue;

        #endregion

        #region Instance Properties

        /// <summary>
        /// Empty text gives Empty even while HasError is true, so an error only shows once the
        /// field has a value.
        /// </summary>
        public TextFieldStatus Status
        {
            get
            {
                if (!string.IsNullOrEmpty(TextFieldValue))
                {
                    if (HasError)
                        return TextFieldStatus.HasError;

                    return TextFieldStatus.Completed;
                }
                return TextFieldStatus.Empty;
            }
        }

        public bool HasError
        {
            get
            {
                return hasError;
            }
            private set
            {
                SetProperty(ref hasError, value);
                RaisePropertyChanged(() => Status);
            }
        }

        public string ErrorLabel
        {
            get
            {
                return errorLabel;
            }
            private set
            {

                SetProperty(ref errorLabel, value);
            }
        }

        public string TextFieldValue
        {
            get
            {
                return textFieldValue;
            }
            set
            {
                SetProperty(ref textFieldValue, value);
                RaisePropertyChanged(() => Status);
            }
        }
        #endregion

        public TextFieldChecker(IList<Func<string, (bool, string)>> checkFuncs)
        {
            this.checkFuncs = checkFuncs;
        }

        /// <summary>
        /// With the default null no list is built, and every later Check passes.
        /// </summary>
        public TextFieldChecker(Func<string, (bool, string)> uniqueCheckFunc = null)
        {
            if (uniqueCheckFunc != null)
                checkFuncs = new List<Func<string, (bool, string)>>() { uniqueCheckFunc };
        }

        /// <summary>
        /// Execute all <c>Func</c>
        /// </summary>
        /// <returns><c>true</c>, Success all <c>Func</c>. <c>false</c>, Else</returns>
        public bool Check()
        {
            // A null or empty list counts as success and clears any previous error, including one
            // set by SetCustomErrorLabel.
            if (checkFuncs != null && checkFuncs.Count > 0)
            {
                foreach (Func<string, (bool, string)> checkMethod in checkFuncs)
                {
                    (bool isSucess, string error) = checkMethod(TextFieldValue);
                    // Each passing function resets HasError to false, and the first failing one
                    // sets it and exits the loop. With checks [required, email] and the text
                    // "abc", required passes, email fails, and email's message is kept.
                    if (!isSucess)
                    {
                        HasError = true;
                        ErrorLabel = error;
                        break;
                    }
                    else
                        HasError = false;
                }
            }
            else
                HasError = false;

            // On success ErrorLabel becomes an empty string, not null.
            if (!HasError)
                ErrorLabel = string.Empty;

            return !HasError;
        }

        public bool HasValue()
        {
            return Status != TextFieldStatus.Empty;
        }


        /// <summary>
        /// Flags an error without running any function. The next Check replaces both values with
        /// its own result.
        /// </summary>
        public void SetCustomErrorLabel(string error)
        {
            HasError = true;
            ErrorLabel = error;
        }
    }
}
