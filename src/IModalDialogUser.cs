/// <summary>
/// Three callbacks, one per dialog button, each receiving a string id.
/// </summary>
public interface IModalDialogUser {
    void ModalSelectedButton1(string id);
    void ModalSelectedButton2(string id);
    void ModalSelectedButton3(string id);
}
