namespace PhoneStick.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Кастомный textbox, который корректно отдает управление кнопкам "Отмена" и "Применить"
	/// </summary>
	public sealed class ApplyEditingTextBox : TextBox
	{
		/// <summary>
		/// DepProp для команды "Применить"
		/// </summary>
		public static readonly DependencyProperty ApplyCommandProperty = DependencyProperty.Register("ApplyCommand", typeof(ICommand), typeof(ApplyEditingTextBox), new UIPropertyMetadata(null));
		/// <summary>
		/// DepProp для команды "Отмена"
		/// </summary>
		public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(ApplyEditingTextBox), new UIPropertyMetadata(null));

		static ApplyEditingTextBox()
		{
			// Points the control at its own default style key, so it takes a template defined for
			// ApplyEditingTextBox rather than the plain TextBox one.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplyEditingTextBox), new FrameworkPropertyMetadata(typeof(ApplyEditingTextBox)));
		}

		/// <summary>
		/// Instantiates a new ApplyEditingTextBox object
		/// </summary>
		public ApplyEditingTextBox()
		{
			// Return applies on key release. Apply and Cancel get a null parameter, and a null
			// command is skipped.
			this.KeyUp += (s, e) =>
			{
				if (e.Key == Key.Return)
				{
					if (ApplyCommand != null)
					{
						ApplyCommand.Execute(null);
					}
				}
			};

			this.IsVisibleChanged += (s, e) =>
			{
				if ((bool?)e.NewValue == true)
				{
					// The global input hook is attached only while the box is visible and is
					// removed when it hides, so a hidden box never reacts to clicks or keys
					// elsewhere in the app.
					InputManager.Current.PostProcessInput += new ProcessInputEventHandler(Current_PostProcessInput);
					Focus();
					// Arms one apply or cancel for this showing. The handler clears it after the
					// first outside click or Escape.
					this.flag = true;
				}
				else
				{
					InputManager.Current.PostProcessInput -= new ProcessInputEventHandler(Current_PostProcessInput);
				}
			};

			// Selects the whole text on focus so typing replaces the old value.
			this.GotFocus += (s, e) =>
			{
				SelectionStart = 0;
				SelectionLength = Text.Length;
			};
		}

		/// <summary>
		/// Gets or sets команда "Применить"
		/// </summary>
		public ICommand ApplyCommand
		{
			get
			{
				return (ICommand)GetValue(ApplyCommandProperty);
			}

			set
			{
				SetValue(ApplyCommandProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets команда "Отмена"
		/// </summary>
		public ICommand CancelCommand
		{
			get
			{
				return (ICommand)GetValue(CancelCommandProperty);
			}

			set
			{
				SetValue(CancelCommandProperty, value);
			}
		}

		private bool flag;

		// у TextBox-а нет ивентов для потери фокуса и проверки, что мы навели мышку за пределы текстбокса и пресса на других контролах :(
		// и тд. В общем, здесь происходит ручная магия по обработке нажатий кнопок миши и Escape для кастомного TextBox
		private void Current_PostProcessInput(object sender, ProcessInputEventArgs e)
		{
			// Once a command has fired, later clicks and keys are ignored until the box is shown
			// again.
			if (flag)
			{
				// Any mouse-down not over the box counts as leaving the edit and applies it.
				if ((e.StagingItem.Input.RoutedEvent == Mouse.MouseDownEvent) && IsMouseOver == false)
				{
					if (ApplyCommand != null)
					{
						ApplyCommand.Execute(null);
					}

					flag = false;
				}
				else if ((e.StagingItem.Input.RoutedEvent == Keyboard.KeyDownEvent) && ((e.StagingItem.Input as KeyEventArgs).Key == Key.Escape))
				{
					if (CancelCommand != null)
					{
						CancelCommand.Execute(null);
					}

					flag = false;
				}
			}
		}
	}
}
