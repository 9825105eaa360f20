/*
 * Keeps one button of a group highlighted. The constructor paints every button in the default
 * color, and Highlight gives the selected color to the button passed in while resetting all the
 * others, so only one stays marked.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NavigationView
{
	public class NavigationButtons
	{
		private List<Button> buttons;
		private Color defaultColor;
		private Color selectedColor;

		public NavigationButtons(List<Button> buttons, Color defaultColor, Color selectedColor)
		{
			this.buttons = buttons;
			this.defaultColor = defaultColor;
			this.selectedColor = selectedColor;
			SetButtonColor();
		}

		private void SetButtonColor()
		{
			foreach (Button button in buttons)
			{
				button.BackColor = defaultColor;

			}
		}

		public void Highlight(Button selectedButton)
		{
			foreach (Button button in buttons)
			{
				if (button == selectedButton)
				{
					selectedButton.BackColor = selectedColor;
				}
				else
				{
					button.BackColor = defaultColor;
				}
			}
		}


	}
}
