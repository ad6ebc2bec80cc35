''' <summary>
''' Declares a control that sets DefaultStyleKey to its own type, so its default style is looked up
''' by that type.
''' </summary>
Public Class $safeitemname$
    Inherits Control

    Public Sub New()
        Me.DefaultStyleKey = GetType($safeitemname$)
    End Sub
End Class
