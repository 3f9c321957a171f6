/*
 * Holds one Notification model for the view and routes every change through it. The element
 * setters pass a Border, Button or Label into the model and discard what it returns. Show, Hide
 * and Dismiss flip its IsHidden flag, and every path ends by calling UpdateUiElement.
 */
using CardManager.Classes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using Microsoft.Maui.Graphics.Converters;

namespace CardManager;

public partial class NotificationView
{
    /// <summary>
    /// Starts with a fresh instance, so element setters that run before any Show have a model to
    /// write into.
    /// </summary>
    private Notification notification = new();

    public Border UiElement
    {
        set
        {
            _ = notification.SetBorder(value);
            UpdateUiElement();
        }
    }

    public Button UiElementButton
    {
        set
        {
            _ = notification.SetButtonElement(value);
            UpdateUiElement();
        }
    }

    public Label UiElementLabel
    {
        set
        {
            _ = notification.SetNotification1Label(value);
            UpdateUiElement();
        }
    }

    public Label UiElementLabel2
    {
        set
        {
            _ = notification.SetNotification2Label(value);
            UpdateUiElement();
        }
    }

    public Notification Notification
    {
        set
        {
            notification = value;
            UpdateUiElement();
        }
    }

    public void Show(CardManager.Classes.Notification notification)
    {
        this.notification = notification;

        // Show(notification) calls UpdateUiElement here and again inside Show(), so it runs twice
        // per call.
        this.UpdateUiElement();
        this.Show();
    }

    public void Show()
    {
        this.notification.IsHidden = false;
        this.UpdateUiElement();
    }

    public void Hide()
    {
        this.notification.IsHidden = true;
        this.UpdateUiElement();
    }

    public void Dismiss()
    {
        // Dismissing only hides, so the model stays assigned and can be shown again.
        Hide();
    }

    private void DismissNotification_Clicked(object sender, EventArgs e)
    {
        this.Dismiss();
    }
}
