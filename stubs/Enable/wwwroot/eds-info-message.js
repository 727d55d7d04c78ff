// Stand-in for the design system's <eds-info-message> web component: shows its message attribute as a status
// message (info, warning or error), drawn again whenever status or message change.
customElements.define('eds-info-message', class extends HTMLElement {
    static observedAttributes = ['status', 'message'];

    connectedCallback() {
        this.render();
    }

    attributeChangedCallback() {
        this.render();
    }

    render() {
        const status = this.getAttribute('status') ?? 'info';
        const box = document.createElement('div');
        box.className = `info-message info-message--${status}`;
        box.setAttribute('role', status === 'info' ? 'status' : 'alert');
        box.textContent = this.getAttribute('message') ?? '';
        (this.shadowRoot ?? this.attachShadow({ mode: 'open' })).replaceChildren(box);
    }
});
