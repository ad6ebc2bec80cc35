' User control whose constructor does nothing but load its paired markup through
' InitializeComponent.
Partial Public Class MainPage
    Inherits UserControl

    Public Sub New()
        InitializeComponent()
    End Sub
End Class
